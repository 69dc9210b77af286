/*
 * Maps an ApplicationRole onto a flat model with Id, name and RoleCodigo, with Id marked as the
 * Key.
 */
using ProyectoCalidad.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    /// <summary>
    /// Crear roles en usuarios...........
    /// </summary>
    public class RoleViewModel
    {
        [Key]
        public string Id { get; set; }
        public string Nombre { get; set; }
        public string RoleCodigo { get; set; }

        public RoleViewModel() { }

        /// <summary>
        /// Copies Id, Name and RoleCodigo from the role; passing null throws
        /// NullReferenceException.
        /// </summary>
        public RoleViewModel(ApplicationRole role)
        {
            this.Id = role.Id;
            this.Nombre = role.Name;
            this.RoleCodigo = role.RoleCodigo;
        }
    }
}
