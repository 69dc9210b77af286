/*
 * Holds a user and a Jurado together with three lists: InstitucionPostulante entries, a second
 * list named Selecionadas, and JuradoInstitucion links.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class InstitucionPostulanteModel
    {   
        public List<InstitucionPostulante> InstitucionPostulantes { get; set; }
        public ApplicationUser Usuario { get; set; }
        public Jurado Jurado { get; set; }
        public List<InstitucionPostulante> Selecionadas { get; set; }
        public List<JuradoInstitucion> JuradoInstituciones { get; set; }
      
    }
}
