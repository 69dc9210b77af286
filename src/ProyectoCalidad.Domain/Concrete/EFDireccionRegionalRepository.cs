/*
 * Reads regional directorate rows through a context that each repository instance creates for
 * itself.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDireccionRegionalRepository : IDireccionRegionalRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DireccionRegional> DireccionesRegionales => context.DireccionRegional;

        /// <summary>
        /// Find returns an entity this context already tracks without querying, or null when no row
        /// has this key.
        /// </summary>
        public DireccionRegional GetDireccionRegionalByID(int direccionRegionalId) => context.DireccionRegional.Find(direccionRegionalId);
    }
}
