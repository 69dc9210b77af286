/*
 * An award list plus three dynamic sequences for the evaluator menu. Their members are resolved at
 * runtime, so a renamed property fails only when the view runs.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EvaluadoresMenuModel
    {
        public IEnumerable<Premio> Premios { get; set; }
        public IEnumerable<dynamic> pnc { get; set; }
        public IEnumerable<dynamic> ppc { get; set; }
        public IEnumerable<dynamic> pimp { get; set; }
    }
}
