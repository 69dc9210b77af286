using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFHistoriaPremioRepository : IHistoriaPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        /// <summary>
        /// The query is not executed here, so callers' filters run in the database.
        /// </summary>
        public IQueryable<HistoriaPremio> HistoriaPremio => context.HistoriaPremio;
    }
}
