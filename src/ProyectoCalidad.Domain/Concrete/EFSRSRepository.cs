/*
 * Exposes the SRS set as a deferred query over a context created with each repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSRSRepository : ISRSRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<SRS> SRS => context.SRS;
    }
}
