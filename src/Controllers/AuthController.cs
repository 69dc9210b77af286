/*
 * Links the logged-in Identity user to a UsuarioChat record and signs Pusher channel subscriptions
 * for it. Login finds or creates the record matching both the posted username and the current user
 * id, stores it in Session and redirects to the chat page. AuthForChannel reads that session
 * object, so it only succeeds after Login in the same session. Presence channels are signed with
 * the user's ConnectionId and UserName as member data. Other channels are signed only when the
 * ConnectionId is a whole dash-separated segment of the channel name.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class AuthController : Controller
    {
        PusherServer.Pusher pusher;

        public AuthController()
        {
            PusherServer.PusherOptions options = new PusherServer.PusherOptions();
            options.Cluster = "PUSHER_APP_CLUSTER";
            pusher = new PusherServer.Pusher("PUSHER_APP_ID", "PUSHER_APP_KEY", "PUSHER_APP_SECRET", options);
            
        }


        [HttpPost]
        public ActionResult Login()
        {
            var user_name = Request.Form["username"];

            // An empty or whitespace-only username returns to the site root without touching the
            // database.
            if (user_name == null || user_name.Trim() == "")
            {
                return Redirect("/");
            }

            using (EFDbContext db = new EFDbContext())
            {
                var usuarioID = User.Identity.GetUserId();
                var _user = db.UsuarioChat.FirstOrDefault(u => u.UserName == user_name && u.UserID == usuarioID);

                if (_user == null)
                {
                    _user = new UsuarioChat { UserName = user_name, UserID = usuarioID };
                    db.UsuarioChat.Add(_user);
                    db.SaveChanges();
                }

                // A record without a ConnectionId uses its UsuarioChatID as text in its place.
                _user.ConnectionId = _user.ConnectionId ?? _user.UsuarioChatID.ToString();
                Session["UsuarioChat"] = _user;
            }

            return Redirect("/Chat/Mensajes");
        }

        public JsonResult AuthForChannel(string channel_name, string socket_id)
        {

            if (Session["UsuarioChat"] == null)
            {
                return Json(new { error = "User is not logged in" });
            }
            var user = (UsuarioChat)Session["UsuarioChat"];
            
            // Any channel whose name contains "presence" is treated as a presence channel.
            if (channel_name.IndexOf("presence") >= 0) // If this is a presence channel
            {
                var presenceData = new PusherServer.PresenceChannelData
                {
                    user_id = user.ConnectionId,
                    user_info = new
                    {
                        name = user.ConnectionId,
                        twitter_id = user.UserName
                    }
                };

                var presenceAuth = pusher.Authenticate(channel_name, socket_id, presenceData);
                return Json(presenceAuth);
            }

            // Dashes are added on both sides so only whole segments match: ConnectionId "7" is
            // accepted for "private-7-12" but not for "private-17".
            if (("-" + channel_name + "-").IndexOf("-" + user.ConnectionId + "-") == -1) // the user's id must be a whole part of the channel name
            {
                return Json(new { error = "User cannot join channel" });
            }
            var auth = pusher.Authenticate(channel_name, socket_id);

            return Json(auth);
        }
    }
}
