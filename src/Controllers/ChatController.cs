/*
 * Runs a team chat room for award evaluators, where an account may enter a room only if an
 * evaluator record links it to that team. Entering a room stores the user's id, name, email and
 * room in session. It then builds the room name, the member list and the recent messages as HTML
 * strings in ViewBag, adding the user to the room's member rows on first entry and saving an entry
 * message before reading history. The private helpers read the user id from session, so the
 * session must be filled before they run. SignOut removes the member row, saves a leaving message
 * and clears the session.
 */
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System.Text;
using ProyectoCalidad.Domain.Abstract;
using System.Configuration;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class ChatController : Controller
    {
        /// <summary>
        /// Backing field for UserManager; when it is null, the getter resolves a manager from the
        /// OWIN context instead.
        /// </summary>
        private ApplicationUserManager _userManager;
        IUsuariosRepository UsuarioRepository;
        IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        IEquiposRepository EquipoRepository;
        /// <summary>
        /// Context created with the controller and used by SalasDeChat, Index, Mensajes and
        /// GetLoggedInUsers, while GetMessages, InsertMessage and SignOut each create their own.
        /// </summary>
        EFDbContext db = new EFDbContext();
        public string UserName = "admin";
        public string UserImage = "/images/DP/dummy.png";

        public ChatController(IUsuariosRepository UsuarioRepo, IEquipoEvaluadorRepository equipoEvaluadorRepository, IEquiposRepository equipoRepository)
        {
            UsuarioRepository = UsuarioRepo;
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            EquipoRepository = equipoRepository;
        }

        public ApplicationUserManager UserManager
        {
            get
            {
                // The resolved manager is not stored back into the field, so each access asks the
                // OWIN context again while the field is null.
                return _userManager ?? HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
            private set
            {
                _userManager = value;
            }
        }

        /// <summary>
        /// Returns a partial view listing active teams for the first evaluator record of the
        /// logged-in user, or a partial view with no model when the user has no evaluator record.
        /// </summary>
        [ChildActionOnly]//--PARA QUE ESTE ACTION NO SIRVA MAS QUE COMO PARTIAL VIEW
        public ActionResult SalasDeChat()
        {
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());// TRAE EL USUARIO LOGUEADO CON SESION
            EvaluadorPremio evaluador = db.EvaluadorPremio.FirstOrDefault(x => x.UsuarioID == user.Id); // busco el evaluador que tenga el mismo ID del usuario logueado
            if (evaluador == null) {
                return PartialView();
            }
            // The list holds only teams with that evaluator's single EquipoID whose Estado is
            // true.
            var lista = db.Equipos.Where(e => e.EquipoID == evaluador.EquipoID).Where(e => e.Estado == true).ToList();
            return PartialView(lista);
        }

        /// <summary>
        /// The evaluator lookup needs both this user and this team, so a user assigned only to
        /// other teams is redirected to Home with valor "sinequipo".
        /// </summary>
        public ActionResult Index(int id)
        {
            ViewBag.roomId = id;
            Equipos room = EquipoRepository.GetEquipoById(id);
            ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());// TRAE EL USUARIO LOGUEADO CON SESION
            EvaluadorPremio evaluador = db.EvaluadorPremio.FirstOrDefault(x => x.UsuarioID == usuario.Id && x.EquipoID == id); // busco el evaluador del equipo de la sala que tenga el mismo ID del usuario logueado
            if (evaluador == null)
            {
                return RedirectToAction("Index", "Home", new { valor = "sinequipo" });
            }

            // Session values are set before the helpers run because GetLoggedInUsers and
            // InsertMessage read ChatUserID from the session.
            Session["ChatUserID"] = usuario.Id;
            Session["UserName"] = usuario.NombreApellido;
            Session["Email"] = usuario.Email;
            Session["RoomID"] = id;

            GetRoomInformation(id);
            GetLoggedInUsers(room.EquipoID);

            // The entry message is saved before GetMessages runs, so the history shown already
            // contains it; its text is the ChatLoggedInText app setting followed by the current
            // time.
            InsertMessage(room.EquipoID, ConfigurationManager.AppSettings["ChatLoggedInText"] + " " + DateTime.Now.ToString());//insert a new chat message to the current class room
            GetMessages(room.EquipoID);//Get all chat messages from the server
            return View("Mensajes");
        }

        /// <summary>
        /// Unlike Index, takes the room from the first evaluator record of the user whatever the
        /// team, and only fills the session; it builds no ViewBag data.
        /// </summary>
        public ActionResult Mensajes()
        {
            ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());// TRAE EL USUARIO LOGUEADO CON SESION
            EvaluadorPremio evaluador = db.EvaluadorPremio.FirstOrDefault(x => x.UsuarioID == usuario.Id); // busco el evaluador que tenga el mismo ID del usuario logueado
            if (evaluador == null)
            {
                return RedirectToAction("Index", "Home", new { valor = "sinequipo" });
            }

            Session["RoomID"] = evaluador.EquipoID;
            Session["ChatUserID"] = usuario.Id;
            Session["UserName"] = usuario.NombreApellido;
            Session["Email"] = usuario.Email;

            return View("Mensajes");
        }

        /// <summary>
        /// Looks up the team by id and exposes its id as a string and its Descripcion as the room
        /// name.
        /// </summary>
        private void GetRoomInformation(int? id)
        {
            //GET THE CURRENT VIDEO CLASS ROOM
            Equipos room = EquipoRepository.Equipos.Where(r => r.EquipoID == id).SingleOrDefault();
            ViewBag.roomId = room.EquipoID.ToString();
            ViewBag.roomName = room.Descripcion;
        }

        /// <summary>
        /// Adds the current user to the room's UsuarioChat rows when absent, then renders every
        /// member of the room as HTML into ViewBag.Users.
        /// </summary>
        private void GetLoggedInUsers(int id)
        {
            string usuarioid = Session["ChatUserID"].ToString();

            //check if user is an admin - who is a moderator of the room
            var moderator = db.EvaluadorPremio.Where(u => u.UsuarioID == usuarioid && u.EquipoID == id).SingleOrDefault();


            //CHECK TO SEE IF THE USER IS THERE ALREADY
            var loggedInUser = db.Users.Find(usuarioid);
            // Rooms are stored as strings in UsuarioChat, so the int id is converted; the Any
            // check keeps a single row per user and room when the room is re-entered.
            if (loggedInUser != null && !db.UsuarioChat.Any(l => l.UserID == usuarioid && l.RoomID == id.ToString()))
            {
                //INSERT USER INTO CHATUSER TABLE
                UsuarioChat u = new UsuarioChat();
                u.UserID = loggedInUser.Id;
                u.UserName = loggedInUser.UserName;
                // LoginTime keeps only the short date text, without the time of day.
                u.LoginTime = System.DateTime.Now.ToShortDateString();
                u.RoomID = id.ToString();
                u.UserImage = loggedInUser.Imagen;
                db.UsuarioChat.Add(u);
                db.SaveChanges();
            }

            //GET USER IMAGES AND STANDARD VIDEO CHAT BUTTONS
            string userList = "";
            string userImage = "";
            StringBuilder sb = new StringBuilder();

            foreach (var user in db.UsuarioChat.Where(l => l.RoomID == id.ToString()))
            {
                //load images
                if (!string.IsNullOrEmpty(user.UserImage))
                {
                    // The image path and user name are HTML-encoded because ViewBag.Users is
                    // written into the page as markup.
                    userImage = "<img src='" + HttpUtility.HtmlAttributeEncode(user.UserImage) + "' style='vertical-align:middle' alt=''>  ";
                }

                //display the name
                if (user.UserID != (string)Session["ChatUserID"])
                {
                    sb.Append(userImage + "<a href=#>" + HttpUtility.HtmlEncode(user.UserName) + "</a><br>");
                }


                else
                {
                    sb.Append(userImage + "<b>" + HttpUtility.HtmlEncode(user.UserName) + "</b><br>");
                }

            }

            ViewBag.Users = sb.ToString();
        }

        /// <summary>
        /// Takes the room's 100 newest messages by descending TimeStamp and then sorts them
        /// ascending; with 150 messages, for example, messages 51 to 150 are shown oldest first.
        /// </summary>
        private void GetMessages(int id)
        {
            var db = new EFDbContext();

            //GET THE LAST 100 HISTORY RECORDS
            var Messages = db.Messages
                .Where(m => m.RoomID == id.ToString())
                .OrderByDescending(m => m.TimeStamp)
                .Take(100)
                .OrderBy(m => m.TimeStamp);

            if (Messages != null)
            {
                StringBuilder sb = new StringBuilder();
                // flip alternates between 0 and 1, so every second message block gets a grey
                // background.
                int flip = 0;
                foreach (var message in Messages)
                {

                    if (flip == 0)
                    {
                        sb.Append("<div style='padding: 10px;'>");
                        flip = 1;
                    }
                    else
                    {
                        sb.Append("<div style='background-color: #EFEFEF; padding: 10px;'>");
                        flip = 0;
                    }

                    // The message text is HTML-encoded because ViewBag.Messages is written into
                    // the page as markup.
                    sb.Append(HttpUtility.HtmlEncode(message.Text) + "</div>");
                }

                ViewBag.Messages = sb.ToString();
            }
        }

        /// <summary>
        /// Saves one message for room id from the session user on its own context; null or empty
        /// text is stored as an empty string, and no recipient is set.
        /// </summary>
        private void InsertMessage(int id, string text)
        {
            var db = new EFDbContext();

            Messages msg = new Messages();
            msg.RoomID = id.ToString();
            msg.UserID = Session["ChatUserID"].ToString();
            if (string.IsNullOrEmpty(text))
            {
                msg.Text = "";
            }
            else
            {
                msg.Text = text;
            }

            msg.ToUserID = null;
            msg.TimeStamp = DateTime.Now;

            db.Messages.Add(msg);
            db.SaveChanges();
        }

        /// <summary>
        /// Signs the session user out of room id; with no ChatUserID in session, it returns the
        /// Index view without changing data.
        /// </summary>
        public ActionResult SignOut(int id)
        {
            var db = new EFDbContext();
            if (Session["ChatUserID"] == null) // ya salio de la sala (p. ej. al recargar la pagina)
            {
                return View("Index");
            }
            string usuarioid = Session["ChatUserID"].ToString();

            //REMOVE THE USER FROM THE CHATUSER TABLE
            UsuarioChat loggedInUser = db.UsuarioChat.Where(l => l.UserID == usuarioid && l.RoomID == id.ToString()).SingleOrDefault();

            db.UsuarioChat.Remove(loggedInUser);
            db.SaveChanges();


            // The leaving message is saved before Session.Clear because InsertMessage reads
            // ChatUserID from the session.
            InsertMessage(id, "Just logged out! " + DateTime.Now.ToString());

            Session.Clear();
            return View("Index");
        }



    }
}
