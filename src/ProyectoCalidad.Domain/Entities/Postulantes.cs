/*
 * Declares the entities of a premio application. They cover the applicant institution and its
 * guide, applicant users, per-example guide answers, the memory document, evidence files,
 * institution uploads, and applicant documents with their types. Rows relate mostly through plain
 * integer IDs, and only a few carry navigations EF can load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProyectoCalidad.Domain.Entities
{
    /// <summary>
    /// Links an institution to a premio and its PremioGuia, whose navigations EF pairs with the ID
    /// properties by name. Estado is free text.
    /// </summary>
    public class InstitucionPostulante
    {
        public int InstitucionPostulanteID { get; set; }
        public string InstitucionNombre { get; set; }
        public string Estado { get; set; }
        public int InstitucionID { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public int PremioGuiaID { get; set; }
        public virtual PremioGuia PremioGuia { get; set; }
        public string ComentarioJurado { get; set; }
        public string ComentarioCoordinador { get; set; }
        public string Comentario { get; set; }
        public string Imagen { get; set; }
        public string RutaCartaCompromiso { get; set; }
        public string Email { get; set; }
        public string FucionarioResponsable { get; set; }
    }

    public class Postulante
    {
        public int PostulanteID { get; set; }
        public int PremioID { get; set; }
        public bool IsActive { get; set; }
        public string UsuarioID { get; set; }
        /// <summary>
        /// Ties Usuario to the string UsuarioID, and EFPostulanteRepository's Include relies on
        /// this to filter by the user's InstitucionPublicaID.
        /// </summary>
        [ForeignKey("UsuarioID")]
        public virtual ApplicationUser Usuario { get; set; }
    }

    public class GuiaPostulantes
    {
        /// <summary>
        /// The key attribute is needed since GuiaPostulanteID does not match GuiaPostulantesID.
        /// Each row holds one answer for one example, with criterion and subcriterion codes stored
        /// beside their IDs.
        /// </summary>
        [Key]
        public int GuiaPostulanteID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int PremioID { get; set; }
        public int GuiaID { get; set; }
        public int CriterioID { get; set; }
        public string CriterioCodigo { get; set; }
        public int SubCriterioID { get; set; }
        public string SubCriterioCodigo { get; set; }
        public int EjemploID { get; set; }
        public string EmeploCodigo { get; set; }
        public string Ejemplo { get; set; }
        public string Comentario { get; set; }
        public string Evidencia { get; set; }
        /// <summary>
        /// Both nullable, so an answer need not be tied to an evaluator team or a premio person.
        /// </summary>
        public int? EquipoEvaluadorID { get; set; }
        public int? PremioPersonaID { get; set; }
    }

    public class MemoriaGuiaPostulante
    {
        public int MemoriaGuiaPostulanteID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public string RutaMemoria { get; set; }
        public string Estado { get; set; }
        public DateTime UltimaActualizacion { get; set; }
    }

    public class Evidencia
    {
        public int EvidenciaID { get; set; }
        public int GuiaPostulanteID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int EjemploID { get; set; }
        public string Estado { get; set; }
        public DateTime FechaAgregada { get; set; }
        public string RutaEvidencia { get; set; }
    }

    /// <summary>
    /// Has no key property, so EF cannot map it as an entity. It describes one file's name and
    /// extension within InstitucionPremio.Files.
    /// </summary>
    public class FilePath
    {
        public string FileName { get; set; }
        public string Extension { get; set; }
    }

    public class InstitucionPremio
    {
        public int InstitucionPremioID { get; set; }
        public int PremioID { get; set; }
        public string UserID { get; set; }
        public string Nombre { get; set; }
        public string Imagen { get; set; }
        public string Documento { get; set; }
        /// <summary>
        /// NotMapped keeps this list out of the table, so it is null on loaded rows until code
        /// fills it.
        /// </summary>
        [NotMapped]
        public List<FilePath> Files { get; set; }
    }

    public class PostulanteDocumentos
    {
        /// <summary>
        /// The key attribute is needed since the convention would look for PostulanteDocumentosID.
        /// Estado starts true, so new documents are active.
        /// </summary>
        [Key]
        public int PostulanteDocumentoID { get; set; }
        public string Documento { get; set; }
        public int TipoDocumentoID { get; set; }
        public int PostulanteID { get; set; }
        public int PremioID { get; set; }
        public bool Estado { get; set; } = true;
    }

    public class TipoDocumento
    {
        public int TipoDocumentoID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
    }
}
