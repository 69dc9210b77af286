/*
 * Pairs one Jurado, held in the Jurados property, with a list of InstitucionPostulante entries.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class JuradoViewModel
    {
        
        public Jurado Jurados { get; set; }
        public List<InstitucionPostulante> InstitucionesPostulantes { get; set; }
    }

}
