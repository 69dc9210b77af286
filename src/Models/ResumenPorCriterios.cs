/*
 * Declares summary holders: a total per Criterio, a richer row with nullable criterion and
 * subcriterion IDs plus codes and evaluator figures, and an empty class.
 */
using ProyectoCalidad.Domain.Entities;
using System.Data.Entity;

namespace ProyectoCalidad.WebUI.Models
{
    /// <summary>
    /// para hacer reportes
    /// </summary>
    public class ResumenPorCriterios
    {
        public int Total { get; set; }

        public virtual Criterio Criterios { get; set; }
    }


    public class ResumenPuntuacionViewModel
    {
        public int Total { get; set; }

        /// <summary>
        /// Nullable IDs let a row refer to a criterion, a subcriterion, or neither; null means
        /// unset.
        /// </summary>
        public int? CriterioID { get; set; }
        public string CriterioCodigo { get; set; }

        public virtual Criterio Criterios { get; set; }

        public int? SubCriterioID { get; set; }
        public string SubCriterioCodigo { get; set; }

        public virtual SubCriterio SubCriterios { get; set; }

        public string Evaluador { get; set; }

        public int TotalEvaluador { get; set; }

        public int PromedioEvaluador { get; set; }

    }

    public class ResumenPorSubcriterios
    {
        
    }
}
