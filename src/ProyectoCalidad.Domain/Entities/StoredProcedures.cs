/*
 * Plain data classes with only auto-properties: each row belongs to one InstitucionPostulanteID
 * and holds a decimal total or Puntuacion, plus criterion, subcriterion or evaluator columns
 * depending on the class. None of them has logic.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class sp_CalculoPuntuacion
    {
        public int InstitucionPostulanteID { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// The nullable IDs and PromedioEvaluador let one row shape carry totals that have no
        /// criterion, subcriterion or evaluator, while PuntuacionTotal is never null.
        /// </summary>
        public int? CriterioID { get; set; }
        public string CriterioCodigo { get; set; }
        public int? SubCriterioID { get; set; }
        public string SubCriterioCodigo { get; set; }
        public int? EvaluadorID { get; set; }
        public string Evaluador { get; set; }
        public decimal? PromedioEvaluador { get; set; }
        public decimal PuntuacionTotal { get; set; }
    }

    public class sp_CalcularPuntuacionSubCriterios
    {
        public int InstitucionPostulanteID { get; set; }
        public int CriterioID { get; set; }
        public string CriterioCodigo { get; set; }
        public int SubCriterioID { get; set; }
        public string SubCriterioCodigo { get; set; }
        public decimal Puntuacion { get; set; }
    }

    /// <summary>
    /// It adds no members, so it has exactly the columns of its base class, but under a separate
    /// type.
    /// </summary>
    public class sp_CalcularPuntuacionSubCriteriosPostVisita : sp_CalcularPuntuacionSubCriterios
    {
    }

    public class sp_CalcularPuntuacionTotalEvaluador
    {
        public int InstitucionPostulanteID { get; set; }
        public int CriterioID { get; set; }
        public string CriterioCodigo { get; set; }
        public string Iniciales { get; set; }
        public string Puntuaciones { get; set; }
        public decimal PuntuacionTotal { get; set; }
    }

    public class sp_CalcularPuntuacionPremio
    {
        public int InstitucionPostulanteID { get; set; }
        public string InstitucionNombre { get; set; }
        public decimal PuntuacionTotal { get; set; }
    }
}
