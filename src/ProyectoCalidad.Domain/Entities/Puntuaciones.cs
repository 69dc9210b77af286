/*
 * Declares score records and comment models. GuiaPostulantePuntuacion keeps one evaluator's four
 * decimal scores for a subcriterion, before and after a visit. GuiaPostulantePuntuacionPimp keeps
 * a juror's eight integer scores for a criterion, and GuiaPostulantePuntuacionPPC keeps an
 * applicant's pre and post integer scores per subcriterion. The two comment classes only group
 * evaluator and jury text with their IDs.
 */
using System;

namespace ProyectoCalidad.Domain.Entities
{
    public class GuiaPostulantePuntuacion
    {
        public int GuiaPostulantePuntuacionID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int SubCriterioID { get; set; }
        public int EvaluadorID { get; set; }
        public string NombreEvaluador { get; set; }
        public int EquipoEvaluadorID { get; set; }
        /// <summary>
        /// EquipoID is nullable while EquipoEvaluadorID is not, so a score always carries an
        /// assignment ID but may have no team.
        /// </summary>
        public int? EquipoID { get; set; }
        /// <summary>
        /// The four scores recorded first are stored apart from their PostVisita counterparts
        /// below, so both sets remain side by side in one row.
        /// </summary>
        public decimal PuntuacionP { get; set; }
        public decimal PuntuacionD { get; set; }
        public decimal PuntuacionC { get; set; }
        public decimal PuntuacionA { get; set; }
        public decimal PuntuacionPPostVisita { get; set; }
        public decimal PuntuacionDPostVisita { get; set; }
        public decimal PuntuacionCPostVisita { get; set; }
        public decimal PuntuacionAPostVisita { get; set; }
        public string Comentario { get; set; }
        public string ComentarioPostVisita { get; set; }
        public DateTime FechaHora { get; set; }
        public bool Estado { get; set; }
    }

    public class GuiaPostulantePuntuacionPimp
    {
        public int GuiaPostulantePuntuacionPimpID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        /// <summary>
        /// Scores attach to the juror's assignment to an institution rather than to the juror
        /// directly.
        /// </summary>
        public int JuradoInstitucionID { get; set; }
        public int CriterioID { get; set; }
        public bool Estado { get; set; }
        /// <summary>
        /// Eight fixed columns hold one score each rather than one row per score, so adding a score
        /// slot means adding a property and a column.
        /// </summary>
        public int PuntuacionCriterioUno { get; set; }
        public int PuntuacionCriterioDos { get; set; }
        public int PuntuacionCriterioTres { get; set; }
        public int PuntuacionCriterioCuatro { get; set; }
        public int PuntuacionCriterioCinco { get; set; }
        public int PuntuacionCriterioSeis { get; set; }
        public int PuntuacionCriterioSiete { get; set; }
        public int PuntuacionCriterioOcho { get; set; }
        public DateTime UltimaActualizacion { get; set; }
        public string ComentarioJurado { get; set; }
    }

    public class GuiaPostulantePuntuacionPPC
    {
        public int GuiaPostulantePuntuacionPPCID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int GuiaPostulanteID { get; set; }
        public int CriterioID { get; set; }
        public int SubCriterioID { get; set; }
        /// <summary>
        /// Integers, unlike the decimal evaluator scores.
        /// </summary>
        public int PuntuacionPostulantePre { get; set; }
        public int PuntuacionPostulantePost { get; set; }
        public DateTime Creacion { get; set; }
        public DateTime Modificacion { get; set; }
        public bool Estado { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// Has no key property EF's convention would find, so it cannot be mapped as an entity. It only
    /// carries evaluator comment text with its IDs.
    /// </summary>
    public class ComentariosEvaluadoresViewModel
    {
        public int EvaluadorID { get; set; }
        public int EjemploID { get; set; }
        public int GuiaPostulanteID { get; set; }
        public int PremioID { get; set; }
        public string Siglas { get; set; }
        public string Fortalezas { get; set; }
        public string InformRetorno { get; set; }
        public string PuntoDeVista { get; set; }
        public string Ejemplo { get; set; }
    }

    /// <summary>
    /// Carries a juror's strengths and improvement areas for one criterion and institution. Like
    /// the class above, it has no key property.
    /// </summary>
    public class ComentariosJuradoModel
    {
        public int CriterioID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int JuradoID { get; set; }
        public string PuntosFuertes { get; set; }
        public string AreaMejora { get; set; }
    }
}
