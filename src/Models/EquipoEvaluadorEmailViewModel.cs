/*
 * Two email payload models: one holds evaluators and a list of strings, the other a jury with its
 * applicant institutions.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EquipoEvaluadorEmailViewModel
    {
        /// <summary>
        /// Both lists start empty, so views can loop over them without a null check.
        /// AsignacionJuradoToEmailModel has no such constructor.
        /// </summary>
        public EquipoEvaluadorEmailViewModel()
        {
            ipNombre = new List<string>();
            evaluadores = new List<EvaluadorPremio>();
        }

        
        public List<EvaluadorPremio> evaluadores { get; set; }
        public List<string> ipNombre { get; set; }
        
    }

    public class AsignacionJuradoToEmailModel
    {
        public List<InstitucionPostulante> ListaInstituciones { get; set; }
        public Jurado Jurado { get; set; }

    }
}
