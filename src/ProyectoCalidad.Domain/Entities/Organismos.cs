/*
 * Declares institution entities and the location and health-establishment lookups they refer to. A
 * RegistroOrganismo holds a subset of an Organismo's fields, and Copy projects it onto the stored
 * Organismo so only the registered fields change. Organismo refers to province, municipality,
 * regional office, district, SRS and DPS rows through nullable IDs without navigations.
 */
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class Organismo
    {
        public int OrganismoID { get; set; }
        public string Nombre { get; set; }
        public string RNC { get; set; }
        public string CodigoCentroEducativo { get; set; }
        public string Sector { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Free text, set to the registration's Estado whenever EFRegistroOrganismoRepository
        /// changes a registration's state.
        /// </summary>
        public string Estado { get; set; }
        public string DireccionFisica { get; set; }
        public string TelefonoOrganismo1 { get; set; }
        public string TelefonoOrganismo2 { get; set; }
        public string Web { get; set; }
        public int? ProvinciaID { get; set; }
        public int? MunicipioId { get; set; }
        public int? DireccionRegionalID { get; set; }
        public string ClasificacionSectorEducativo { get; set; }
        public int? DistritoEducativoID { get; set; }
        public int? ClasificacionSecotrSaludID { get; set; }
        public int? SRSID { get; set; }
        public int? DPSID { get; set; }
        public string FuncionarioNombre { get; set; }
        public string FuncionarioApellido { get; set; }
        public string FuncionarioCargo { get; set; }
        /// <summary>
        /// Not nullable, unlike the location IDs, so an unset official reads as 0.
        /// </summary>
        public int FuncionarioID { get; set; }
        public string UsuarioID { get; set; }
        public string UsuarioUltModificacion { get; set; }
    }

    public class RegistroOrganismo
    {
        public int RegistroOrganismoID { get; set; }
        public int OrganismoID { get; set; }
        public string Nombre { get; set; }
        public string Email { get; set; }
        public string Estado { get; set; }
        public string Comentarios { get; set; }
        public int? ProvinciaID { get; set; }
        public int? MunicipioId { get; set; }
        public int? DireccionRegionalID { get; set; }

        // The stored institution keeps the data the registration does not hold.
        public Organismo Copy(RegistroOrganismo registro)
        {
            Organismo organismo;
            // Loads the current row in a short-lived context that is disposed before returning, so
            // the result is detached from any context. When the ID is not stored, a new Organismo
            // is filled instead. Values come from the registro argument, not from the instance
            // Copy is called on.
            using (var context = new Concrete.EFDbContext())
                organismo = context.Organismo.Find(registro.OrganismoID) ?? new Organismo();
            // Only these seven fields change. RNC, phones, web and official data keep their stored
            // values, or stay null for a new Organismo.
            organismo.OrganismoID = registro.OrganismoID;
            organismo.Nombre = registro.Nombre;
            organismo.Email = registro.Email;
            organismo.Estado = registro.Estado;
            organismo.ProvinciaID = registro.ProvinciaID;
            organismo.MunicipioId = registro.MunicipioId;
            organismo.DireccionRegionalID = registro.DireccionRegionalID;
            return organismo;
        }
    }

    public class Funcionario
    {
        public int FuncionarioID { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Cargo { get; set; }
        public string FullName { get; set; }
    }

    public class Provincias
    {
        /// <summary>
        /// The key attribute is needed because ProvinciaID differs from the convention name
        /// ProvinciasID.
        /// </summary>
        [Key]
        public int ProvinciaID { get; set; }
        public string Nombre { get; set; }
        public string Provincia { get; set; }
    }

    public class Municipios
    {
        /// <summary>
        /// Likewise, MunicipioId differs from MunicipiosID.
        /// </summary>
        [Key]
        public int MunicipioId { get; set; }
        public string MunicipioNombre { get; set; }
        public int? ProvinciaID { get; set; }
    }

    public class DireccionRegional
    {
        public int DireccionRegionalID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
    }

    public class DistritoEducativo
    {
        public int DistritoEducativoID { get; set; }
        public string CodigoPadre { get; set; }
        public string Nombre { get; set; }
    }

    public class SRS
    {
        /// <summary>
        /// SRSID matches EF's ClassNameID key convention, so no attribute is needed, and the same
        /// holds for DPSID below.
        /// </summary>
        public int SRSID { get; set; }
        public string NombreEstablecimiento { get; set; }
    }

    public class DPS
    {
        public int DPSID { get; set; }
        public string NombreEstablecimiento { get; set; }
    }
}
