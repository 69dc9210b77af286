/*
 * Extends the ASP.NET Identity user with name, role, image, flags and an optional public
 * institution, and extends the Identity role with a role code.
 */
using Microsoft.AspNet.Identity.EntityFramework;

namespace ProyectoCalidad.Domain.Entities
{
    public class ApplicationUser : IdentityUser
    {
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        /// <summary>
        /// Read-only, so EF does not map it. A null Apellido gives Nombre followed by a trailing
        /// space.
        /// </summary>
        public string NombreApellido => Nombre + " " + Apellido;
        public string Role { get; set; }
        public string Imagen { get; set; }
        public string Comentario { get; set; }
        public bool Aspirante { get; set; }
        public bool IsJurado { get; set; }
        public bool IsActive { get; set; }
        public int? InstitucionPublicaID { get; set; }

        public string NombreCompleto(string nombre, string apellido)
        {
            return nombre + " " + apellido;
        }
    }

    public class ApplicationRole : IdentityRole
    {
        public string RoleCodigo { get; set; }
    }
}
