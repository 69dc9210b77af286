/*
 * Row for one InstitucionPostulante and criterion, with four fixed evaluator name slots and an
 * integer total per slot.
 */
using System.Web;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class ReportePorEvaluador
    {
        public InstitucionPostulante InstitucionPostulante { get; set; }
        public string Criterio { get; set; }
        public string Evaluador1 { get; set; }
        public string Evaluador2 { get; set; }
        public string Evaluador3 { get; set; }
        public string Evaluador4 { get; set; }
        /// <summary>
        /// TotalEvaluadorN pairs with EvaluadorN by number; unset totals stay zero.
        /// </summary>
        public int TotalEvaluador1 { get; set; }
        public int TotalEvaluador2 { get; set; }
        public int TotalEvaluador3 { get; set; }
        public int TotalEvaluador4 { get; set; }
    }
}
