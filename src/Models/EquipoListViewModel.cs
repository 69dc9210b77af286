/*
 * An award and its applicant institutions, keyed by PremioID, for a list view.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;
namespace ProyectoCalidad.WebUI.Models
{
    public class EquipoListViewModel
    {
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public virtual ICollection<InstitucionPostulante> InstitucionPostulantes { get; set; }
    }
}
