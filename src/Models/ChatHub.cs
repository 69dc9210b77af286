/*
 * Runs a SignalR chat where evaluators talk in rooms named by team id, plus one global channel.
 * Each hub method takes the sender from the signed-in identity and the database. Room actions
 * check membership through EsEvaluadorDeSala before pushing to clients. The static ConnectedUsers
 * and CurrentMessage lists are shared by every hub instance and guarded by locks. CurrentMessage
 * keeps the last 100 messages, and Connect replays them to a caller who joins. Only group messages
 * are also saved to the database.
 */
using Microsoft.Ajax.Utilities;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProyectoCalidad.WebUI.Models
{
    public class ChatHub : Hub
    {
        /// <summary>
        /// A new context is created with each hub instance, so it holds no state between calls,
        /// unlike the static lists below.
        /// </summary>
        EFDbContext ConnC = new EFDbContext();

        /// <summary>
        /// Live connections across all hub instances; lock it before reading or writing it.
        /// OnDisconnected removes entries by connection id.
        /// </summary>
        private static List<UsuarioChat> ConnectedUsers = new List<UsuarioChat>();
        /// <summary>
        /// Rolling in-memory history capped at 100 entries. Grupo is null for global messages and
        /// holds the room id string for room messages.
        /// </summary>
        private static List<Messages> CurrentMessage = new List<Messages>();

        public void Connect(string userName, string roomID, string usuarioID)
        {
            var id = Context.ConnectionId;
            usuarioID = Context.User.Identity.GetUserId(); // the caller is the signed-in user, whatever name and id the client sends
            userName = ConnC.Users.Find(usuarioID).NombreApellido;

            lock (ConnectedUsers)
            {
                // A connection registers only once, and only if the user is an evaluator of this
                // room's team. Otherwise the call returns silently, with no group join and no
                // callbacks.
                if (ConnectedUsers.Count(x => x.ConnectionId == id) == 0 && EsEvaluadorDeSala(usuarioID, roomID))
                {               
                    string userImg = GetUserImage(userName);
                    var currentTime = DateTime.Now.ToString();                
                    ConnectedUsers.Add(new UsuarioChat { ConnectionId = id, UserName = userName, UserImage = userImg, LoginTime = currentTime, RoomID = roomID });                
                    if (!string.IsNullOrEmpty(roomID))
                    {
                        // One user can hold several connections, so the room list is reduced to
                        // one entry per display name.
                        var usuariosSala = (ConnectedUsers.Where(x => x.RoomID == roomID).DistinctBy(x => x.UserName)).ToList();
                        Groups.Add(Context.ConnectionId, roomID);
                        var equipoEvaluador = ConnC.EvaluadorPremio.FirstOrDefault(x => x.UsuarioID == usuarioID);
                        List<Messages> mensajesSala;
                        // The replay holds the room's own messages and every global message (Grupo
                        // null), in arrival order.
                        lock (CurrentMessage) mensajesSala = CurrentMessage.Where(x => x.Grupo == roomID || x.Grupo == null).ToList();
                        // send to caller
                        Clients.Caller.onConnected(id, userName, usuariosSala, mensajesSala, DateTime.Now.ToShortTimeString(), roomID, equipoEvaluador.EquipoID);
                        // send to all except caller client
                        Clients.AllExcept(id).onNewUserConnectedToGroup(id, userName, userImg, currentTime, roomID, DateTime.Now.ToShortTimeString(), equipoEvaluador.EquipoID);                    
                    }
                }
            }
        }
        public void SendMessageToAll(string userName, string message, string time)
        {
            userName = ConnC.Users.Find(Context.User.Identity.GetUserId()).NombreApellido; // the sender is the signed-in user
            string UserImg = GetUserImage(userName);
            // The message is cached with no group, so Connect replays it into every room. The
            // broadcast also reaches all clients, not one room.
            AddAllMessageinCache(userName, message, time, UserImg);            
            Clients.All.messageReceived(userName, message, time, UserImg);
        }

        public System.Threading.Tasks.Task JoinGroup(string grupo)
        {
            // A non-evaluator gets an already-completed task, so the client sees success although
            // no group was joined.
            if (!EsEvaluadorDeSala(Context.User.Identity.GetUserId(), grupo))
                return Task.FromResult(0);
            return Groups.Add(Context.ConnectionId, grupo);
        }
        public void SendMessageToGroup(string userName, string message, string time, int roomID, string usuarioID)
        {
            usuarioID = Context.User.Identity.GetUserId(); // the sender is the signed-in user, whatever name and id the client sends
            userName = ConnC.Users.Find(usuarioID).NombreApellido;
            // roomID is an int here but a string in Connect. ToString yields the same group name,
            // so 7 becomes "7".
            if (!EsEvaluadorDeSala(usuarioID, roomID.ToString()))
                return;
            string UserImg = GetUserImage(userName);

            ProyectoCalidad.Domain.Entities.Messages mensaje = new ProyectoCalidad.Domain.Entities.Messages();
            mensaje.RoomID = roomID.ToString();
            mensaje.Text = message;
            mensaje.TimeStamp = DateTime.Now;
            mensaje.UserID = usuarioID;
            // The message is stored before it is cached or broadcast. If SaveChanges throws, the
            // exception is rethrown and nobody receives the message.
            try
            {
                ConnC.Messages.Add(mensaje);
                ConnC.SaveChanges();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            AddMessageinCache(userName, message, time, UserImg, roomID);

            //Getting the group name of the room the message is sent from
            String groupName = roomID.ToString();

            //Sending Message only to the users in the same group
            Clients.Group(groupName).getMessages(userName, message, time, UserImg);
        }

        private void AddAllMessageinCache(string userName, string message, string time, string UserImg)
        {
            lock (CurrentMessage)
            {
                CurrentMessage.Add(new Messages { UserName = userName, Message = message, Time = time, UserImage = UserImg });
                // Adding the 101st entry drops the oldest one, so the list never exceeds 100
                // entries.
                if (CurrentMessage.Count > 100)
                    CurrentMessage.RemoveAt(0);
            }
        }
        private void AddMessageinCache(string userName, string message, string time, string UserImg, int roomID)
        {
            lock (CurrentMessage)
            {
                CurrentMessage.Add(new Messages { UserName = userName, Message = message, Time = time, UserImage = UserImg, Grupo = roomID.ToString() });
                if (CurrentMessage.Count > 100)
                    CurrentMessage.RemoveAt(0);
            }
        }
        /// <summary>
        /// The team id is compared as a string, so roomID must match the text that EquipoID's
        /// ToString gives.
        /// </summary>
        private bool EsEvaluadorDeSala(string usuarioID, string roomID)
        {
            // only the evaluators assigned to the team enter its room
            return ConnC.EvaluadorPremio.Any(x => x.UsuarioID == usuarioID && x.EquipoID.ToString() == roomID);
        }
        public string GetUserImage(string username)
        {
            string defaultImg = "images/dummy.png";
            try
            {
                // If no UsuarioChat row matches, FirstOrDefault returns null and the dereference
                // throws; the empty catch then keeps the default image. A stored value of x.png
                // yields images/DP/x.png.
                string imgUrl = ConnC.UsuarioChat.Where(u => u.UserName == username).FirstOrDefault().UserImage.ToString();
                if (imgUrl != "")
                {
                    defaultImg = "images/DP/" + imgUrl;
                }
            }
            catch (Exception)
            {
            }

            return defaultImg;
        }
        public override Task OnDisconnected(bool stopCalled)
        {
            UsuarioChat item;
            // Lookup and removal each take the lock on their own. A connection that failed
            // Connect's checks is not in the list and raises no notification.
            lock (ConnectedUsers) item = ConnectedUsers.FirstOrDefault(x => x.ConnectionId == Context.ConnectionId);
            if (item != null)
            {
                lock (ConnectedUsers) ConnectedUsers.Remove(item);

                var id = Context.ConnectionId;
                // Every client is told, not only the users in the leaver's room.
                Clients.All.onUserDisconnected(id, item.UserName);
            }

            return base.OnDisconnected(stopCalled);
        }
    }
}
