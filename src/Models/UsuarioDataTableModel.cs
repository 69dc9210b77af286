/*
 * Flat user row with string fields, a bool Estado and a nullable creation date.
 */
using ProyectoCalidad.Domain.Entities;
using System;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class UsuarioDataTableModel
    {
        public string UsuarioId { get; set; }
        /// <summary>
        /// Nullable, so a row can lack a creation date, while Estado defaults to false when unset.
        /// </summary>
        public DateTime? FechaCreacion { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string InstitucionPublica { get; set; }
        public string NumeroIdentidad { get; set; }
        public string Role { get; set; }
        public bool Estado { get; set; }
        public string Email { get; set; }
    }
}
