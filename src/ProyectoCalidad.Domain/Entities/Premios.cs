/*
 * Declares premio types, premios and their guides, and the guide tree: Criterio rows point to a
 * Guia, SubCriterio to a criterion, and Ejemplo to a subcriterion. It also holds award winners,
 * premio history, person records and recognition categories. Estado flags carry active state,
 * which the repositories clear to deactivate a row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class TipoPremio
    {
        public int TipoPremioID { get; set; }
        public string Descripcion { get; set; }
        public string Siglas { get; set; }
        public bool Estado { get; set; }
    }

    public class Premio
    {
        public int PremioID { get; set; }
        public string Descripcion { get; set; }
        public string Version { get; set; }
        public bool Estado { get; set; }
        public int TipoPremioID { get; set; }
        /// <summary>
        /// EF pairs TipoPremio with the non-nullable TipoPremioID by name, so every premio needs a
        /// type.
        /// </summary>
        public virtual TipoPremio TipoPremio { get; set; }
    }

    public class PremioGuia
    {
        public int PremioGuiaID { get; set; }
        public int PremioID { get; set; }
        /// <summary>
        /// GuiaID has no navigation here, so a PremioGuia links a premio to a guide through plain
        /// IDs.
        /// </summary>
        public int GuiaID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
    }

    public class Guia
    {
        public int GuiaID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        /// <summary>
        /// A virtual collection filled through Criterio.GuiaID, so EF can load a guide's criteria
        /// lazily.
        /// </summary>
        public virtual ICollection<Criterio> Criterios { get; set; }
    }

    public class Criterio
    {
        public int CriterioID { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public int GuiaID { get; set; }
        public virtual Guia Guia { get; set; }
    }

    public class SubCriterio
    {
        public int SubCriterioID { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        /// <summary>
        /// A plain ID with no navigation, unlike Ejemplo.SubCriterio.
        /// </summary>
        public int CriterioID { get; set; }
    }

    public class Ejemplo
    {
        public int EjemploID { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public int SubCriterioID { get; set; }
        public virtual SubCriterio SubCriterio { get; set; }
    }

    public class PremioPersonas
    {
        /// <summary>
        /// The key attribute is needed since the convention name PremioPersonasID differs.
        /// </summary>
        [Key]
        public int PremioPersonaID { get; set; }
        public bool Estado { get; set; }
    }

    public class Galardonado
    {
        /// <summary>
        /// Id matches EF's key convention directly. OrganismoID is nullable, so a winner may have
        /// no linked institution.
        /// </summary>
        public int Id { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
        public int? OrganismoID { get; set; }
        public string Galardon { get; set; }
        public string ReconocimientoInternacional { get; set; }
        public string Version { get; set; }
        public DateTime FechaPremiacion { get; set; }
        public DateTime Creacion { get; set; }
    }

    public class HistoriaPremio
    {
        public int HistoriaPremioID { get; set; }
        public int PremioID { get; set; }
        public virtual Premio Premio { get; set; }
    }

    public class CategoriaReconocimiento
    {
        public int CategoriaReconocimientoID { get; set; }
        public string Descripcion { get; set; }
    }
}
