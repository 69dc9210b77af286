/*
 * Single Entity Framework context for the whole domain, extending the Identity context. Users,
 * roles and every domain table therefore share one connection and the dbo schema. Each repository
 * creates its own instance, and the web layer's ApplicationDbContext derives from it, so both
 * sides see the same tables.
 */
using System.Data.Entity;
using Microsoft.AspNet.Identity.EntityFramework;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    /// <summary>
    /// The generic arguments make the Identity tables use these custom user and role entities
    /// instead of the default IdentityUser and IdentityRole.
    /// </summary>
    public class EFDbContext : IdentityDbContext<ApplicationUser, ApplicationRole>
    {
        static EFDbContext()
        {
            // Runs once before the type is first used. With no initializer, Entity Framework
            // neither creates nor alters the database, so the schema must already match the model.
            Database.SetInitializer<EFDbContext>(null);
        }

        /// <summary>
        /// Entity Framework treats "EFDbContext" as a connection string name from configuration, or
        /// as a database name if no such entry exists.
        /// </summary>
        public EFDbContext() : base("EFDbContext") { }

        /// <summary>
        /// Each DbSet maps one entity to its table. The repositories expose these sets directly as
        /// IQueryable, so callers' filters are translated into database queries.
        /// </summary>
        public DbSet<TipoPremio> TipoPremio { get; set; }
        public DbSet<Premio> Premio { get; set; }
        public DbSet<PremioGuia> PremioGuia { get; set; }
        public DbSet<Guia> Guia { get; set; }
        public DbSet<Criterio> Criterio { get; set; }
        public DbSet<SubCriterio> SubCriterio { get; set; }
        public DbSet<Ejemplo> Ejemplo { get; set; }
        public DbSet<PremioPersonas> PremioPersonas { get; set; }
        public DbSet<Galardonado> Galardonado { get; set; }
        public DbSet<HistoriaPremio> HistoriaPremio { get; set; }
        public DbSet<CategoriaReconocimiento> CategoriaReconocimiento { get; set; }
        public DbSet<InstitucionPostulante> InstitucionPostulante { get; set; }
        public DbSet<Postulante> Postulante { get; set; }
        public DbSet<GuiaPostulantes> GuiaPostulantes { get; set; }
        public DbSet<MemoriaGuiaPostulante> MemoriaGuiaPostulante { get; set; }
        public DbSet<Evidencia> Evidencia { get; set; }
        public DbSet<InstitucionPremio> InstitucionPremio { get; set; }
        public DbSet<PostulanteDocumentos> PostulanteDocumentos { get; set; }
        public DbSet<TipoDocumento> TipoDocumento { get; set; }
        public DbSet<GuiaPostulantePuntuacion> GuiaPostulantePuntuacion { get; set; }
        public DbSet<GuiaPostulantePuntuacionPimp> GuiaPostulantePuntuacionPimp { get; set; }
        public DbSet<GuiaPostulantePuntuacionPPC> GuiaPostulantePuntuacionPPC { get; set; }
        public DbSet<Equipos> Equipos { get; set; }
        public DbSet<EquipoEvaluador> EquipoEvaluador { get; set; }
        public DbSet<EvaluadorPremio> EvaluadorPremio { get; set; }
        public DbSet<Jurado> Jurado { get; set; }
        public DbSet<JuradoInstitucion> JuradoInstitucion { get; set; }
        public DbSet<JuradoComentarioGeneral> JuradoComentarioGeneral { get; set; }
        public DbSet<Secretaria> Secretaria { get; set; }
        public DbSet<ReporteActaDeliberacion> ReporteActaDeliberacion { get; set; }
        public DbSet<Agendas> Agendas { get; set; }
        public DbSet<EventoCategoria> EventoCategoria { get; set; }
        public DbSet<PostulantesAgenda> PostulantesAgenda { get; set; }
        public DbSet<Personas> Personas { get; set; }
        public DbSet<EstadoActividad> EstadoActividad { get; set; }
        public DbSet<CargoComite> CargoComite { get; set; }
        public DbSet<Organismo> Organismo { get; set; }
        public DbSet<RegistroOrganismo> RegistroOrganismo { get; set; }
        public DbSet<Funcionario> Funcionario { get; set; }
        public DbSet<Provincias> Provincias { get; set; }
        public DbSet<Municipios> Municipios { get; set; }
        public DbSet<DireccionRegional> DireccionRegional { get; set; }
        public DbSet<DistritoEducativo> DistritoEducativo { get; set; }
        public DbSet<SRS> SRS { get; set; }
        public DbSet<DPS> DPS { get; set; }
        public DbSet<UsuarioChat> UsuarioChat { get; set; }
        public DbSet<Messages> Messages { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Puts every table under dbo unless an entity's own mapping names another schema.
            modelBuilder.HasDefaultSchema("dbo");
            // The base call configures the Identity user, role, claim and login mappings. Without
            // it those entities would lack their keys and table names.
            base.OnModelCreating(modelBuilder);
        }
    }
}
