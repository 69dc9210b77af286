/*
 * Declares PuntosModel, an integer value paired with a string Indice, and a model holding eight
 * separate integer scores alongside jury comments, a list of Criterio entities and an
 * InstitucionPostulante.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class PuntosModel
    {   
        public int Value { get; set; }
        public string Indice { get; set; }
    }
    public class GuiaPostulantePuntuacionPimpModel
    {
        public List<ComentariosJuradoModel> ComentarioJurado { get; set; }
           public int GuiaPostulantePuntuacionPimpID { get; set; }
        /// <summary>
        /// Each criterion score is its own int property rather than a collection, so each reads
        /// zero until set.
        /// </summary>
        public int PuntuacionCriterioUno { get; set; }
        public int PuntuacionCriterioDos { get; set; }
        public int PuntuacionCriterioTres { get; set; }
        public int PuntuacionCriterioCuatro { get; set; }
        public int PuntuacionCriterioCinco { get; set; }
        public int PuntuacionCriterioSeis { get; set; }
        public int PuntuacionCriterioSiete { get; set; }
        public int PuntuacionCriterioOcho { get; set; }

        public List<Criterio> Criterios { get; set; }
        public InstitucionPostulante InstitucionPostulante { get; set; }
    }
}
