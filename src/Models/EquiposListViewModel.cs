/*
 * Gathers what a team-assignment view needs: applicants, teams, the selected institution ids,
 * award and jury. A missing EquipoID or PremioID binds as null, while an absent JuradoID binds as
 * 0.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Entities;
 

namespace ProyectoCalidad.WebUI.Models
{
    public class EquiposListViewModel
    {
       
        public List<InstitucionPostulante> Postulantes { get; set; }
        public IEnumerable<Equipos> Equipos { get; set; }
        public int[] InstitucionPostulanteID { get; set; }
        public int? EquipoID { get; set; }

        public int? PremioID { get; set; }
       
        public string EquipoDescripcion { get; set; }
        public bool Estado { get; set; }
        public Premio Premio { get; set; }
        public int JuradoID { get; set; }
        public Jurado Jurado { get; set; }
      
    }
}
