/*
 * Pairs an InstitucionPostulante with a decimal Total.
 */
using ProyectoCalidad.Domain.Entities;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class ReporteTotalPorInstitucion
    {
        public InstitucionPostulante InstitucionPostulante { get; set; }
        public decimal Total { get; set; }
    }
}
