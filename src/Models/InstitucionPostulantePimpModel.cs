/*
 * Same shape as InstitucionPostulanteModel without the JuradoInstitucion list: user, Jurado,
 * institution list and a Selecionadas list.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class InstitucionPostulantePimpModel
    {
        public List<InstitucionPostulante> InstitucionPostulantes { get; set; }
        public ApplicationUser Usuario { get; set; }
        public Jurado Jurado { get; set; }
        public List<InstitucionPostulante> Selecionadas { get; set; }
      
    }
}
