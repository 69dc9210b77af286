/*
 * Describes one evaluation team for a view: its ids, award and description, the applicant
 * institutions it handles, and its evaluators.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    /// <summary>
    /// View Model para el equipo evaluador 
    /// </summary>
    public class EquipoEvaluadorViewModel
    {
        /// <summary>
        /// The lists start empty so views never meet null. The ids are nullable and stay null until
        /// they are set.
        /// </summary>
        public EquipoEvaluadorViewModel()
        {
            Evaluadores = new List<List<EvaluadorPremio>>();
            InstitucionesPostulantes = new List<InstitucionPostulante>();
        }
        //propiedades ajaznavamiento
        public int EquipoEvaluadorID { get; set; }
        public int? EquipoID { get; set; }
        public Equipos Equipo { get; set; }
        
        public int? PremioID { get; set; }
        public string PremioSiglas { get; set; }
        public string EquipoDescripcion { get; set; }
        public bool EquipoEstado { get; set; }
        public int? Postulantes { get; set; }


        public Premio Premio { get; set; }
        public List<InstitucionPostulante> InstitucionesPostulantes { get; set; }
        /// <summary>
        /// Nested list: each inner list is a separate group of evaluators, so a view loops over it
        /// twice.
        /// </summary>
        public List<List<EvaluadorPremio>> Evaluadores { get; set; }
    }
}
