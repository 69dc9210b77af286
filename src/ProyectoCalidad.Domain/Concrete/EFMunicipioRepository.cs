/*
 * Exposes municipality rows as a deferred query on a context created by each repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFMunicipioRepository : IMunicipioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Municipios> Municipios => context.Municipios;
    }
}
