/*
 * Declares chat entities: a connected user tied to a connection and room, and a stored message.
 * Messages persists room, sender, recipient, text and time. Its NotMapped properties carry display
 * values that EF neither stores nor loads.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProyectoCalidad.Domain.Entities
{
    public class UsuarioChat
    {
        public int UsuarioChatID { get; set; }
        public string ConnectionId { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string UserImage { get; set; }
        public string LoginTime { get; set; }
        public string RoomID { get; set; }
    }

    public class Messages
    {
        [Key]
        public int MessageID { get; set; }
        public string RoomID { get; set; }
        public string UserID { get; set; }
        public string ToUserID { get; set; }
        public string Text { get; set; }
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// These five properties have no columns, so a message read from the database has them null
        /// until code sets them.
        /// </summary>
        [NotMapped]
        public string UserName { get; set; }
        [NotMapped]
        public string Message { get; set; }
        [NotMapped]
        public string Grupo { get; set; }
        [NotMapped]
        public string Time { get; set; }
        [NotMapped]
        public string UserImage { get; set; }
    }
}
