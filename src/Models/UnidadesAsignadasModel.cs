/*
 * Pairs a list of InstitucionPostulante units with a list of JuradoInstitucion assignment records.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class UnidadesAsignadasModel
    {
        public List<InstitucionPostulante> Unidades { get; set; }
        public List<JuradoInstitucion> UnidadesAsignadas { get; set; }
    }
}
