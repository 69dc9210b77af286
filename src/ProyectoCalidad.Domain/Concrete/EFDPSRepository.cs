/*
 * Entity Framework implementation exposing the DPS set of a context that each repository instance
 * creates for itself.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDPSRepository : IDPSRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DPS> DPS => context.DPS;
    }
}
