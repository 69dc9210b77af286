/*
 * Minimal id-and-name pair for a team, fit for dropdowns.
 */
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EquipoViewModel
    {
        public int EquipoID { get; set; }
        public string Nombre { get; set; }
    }
}
