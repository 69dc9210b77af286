/*
 * Declares a premio's evaluation entities: evaluator teams and their assignment to applicant
 * institutions, evaluator users, jurors and their institution assignments, juror comments,
 * secretaries and deliberation-report documents. Most link to Premio through PremioID plus a
 * virtual navigation EF pairs by name. Some reach users through string IDs that ForeignKey ties to
 * ApplicationUser.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProyectoCalidad.Domain.Entities
{
    public class Equipos
    {
        /// <summary>
        /// The key attribute is needed because the class is Equipos and the convention name
        /// EquiposID does not match EquipoID.
        /// </summary>
        [Key]
        public int EquipoID { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public int? PremioID { get; set; }
    }

    public class EquipoEvaluador
    {
        public int EquipoEvaluadorID { get; set; }
        /// <summary>
        /// Nullable and named in ForeignKey on Equipo, so an assignment may have no team, and EF
        /// then leaves Equipo null.
        /// </summary>
        public int? EquipoID { get; set; }
        [ForeignKey("EquipoID")]
        public virtual Equipos Equipo { get; set; }
        /// <summary>
        /// A non-nullable PremioID with a Premio navigation makes the premio required for every
        /// assignment.
        /// </summary>
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public DateTime FechaHoraCreacion { get; set; }
        public DateTime FechaHoraVisita { get; set; }
        public string AprobacionVisita { get; set; }
        public string AprovacionUsuarioVisita { get; set; }
        public string FormularioVisita { get; set; }
    }

    public class EvaluadorPremio
    {
        public int EvaluadorPremioID { get; set; }
        public string UsuarioID { get; set; }
        /// <summary>
        /// ForeignKey maps Usuario onto the string UsuarioID, the key type of Identity users.
        /// </summary>
        [ForeignKey("UsuarioID")]
        public virtual ApplicationUser Usuario { get; set; }
        public int PremioID { get; set; }
        /// <summary>
        /// EquipoID is nullable while EquipoEvaluadorID is not, so an evaluator may have no team
        /// but always carries an assignment ID.
        /// </summary>
        public int? EquipoID { get; set; }
        public int EquipoEvaluadorID { get; set; }
        public bool IsActive { get; set; }
        public bool IsManager { get; set; }
        public bool IsNew { get; set; }
    }

    public class Jurado
    {
        public int JuradoID { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public bool Estado { get; set; }
        /// <summary>
        /// Nullable, so the president flag can be unset as well as true or false.
        /// </summary>
        public bool? Presidente { get; set; }
        public string UsuarioId { get; set; }
        /// <summary>
        /// The attribute's string must match the property name UsuarioId exactly, including its
        /// lowercase d, so renaming either needs the other changed too.
        /// </summary>
        [ForeignKey("UsuarioId")]
        public virtual ApplicationUser Usuario { get; set; }
    }

    public class JuradoInstitucion
    {
        public int JuradoInstitucionID { get; set; }
        public int JuradoID { get; set; }
        public virtual Jurado Jurado { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public virtual InstitucionPostulante InstitucionPostulante { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public bool Estado { get; set; }
        public string Descripcion { get; set; }
        public string UsuarioCreador { get; set; }
        public DateTime FechaModificacion { get; set; }
    }

    public class JuradoComentarioGeneral
    {
        public JuradoComentarioGeneral() { }

        /// <summary>
        /// Sets FechaModificaicon from the given time. The explicit parameterless constructor above
        /// remains, because EF needs one to materialize rows once another constructor exists.
        /// </summary>
        public JuradoComentarioGeneral(DateTime creacion)
        {
            FechaModificaicon = creacion;
        }

        public int JuradoComentarioGeneralID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public virtual InstitucionPostulante InstitucionPostulante { get; set; }
        public int JuradoID { get; set; }
        public virtual Jurado Jurado { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public string Comentario { get; set; }
        public DateTime FechaModificaicon { get; set; }
    }

    /// <summary>
    /// Ties a user, through a string UsuarioID with no navigation, to one premio.
    /// </summary>
    public class Secretaria
    {
        public int SecretariaID { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public string UsuarioID { get; set; }
    }

    public class ReporteActaDeliberacion
    {
        public int ReporteActaDeliberacionID { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public DateTime Creacion { get; set; }
        public DateTime Modificaicon { get; set; }
        public string DocumentoNombre { get; set; }
        public string DocumentoReferencia { get; set; }
    }
}
