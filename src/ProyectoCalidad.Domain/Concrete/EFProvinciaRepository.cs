/*
 * Exposes the Provincias set as a deferred query over a context created with each repository
 * instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFProvinciaRepository : IProvinciaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Provincias> Provincias => context.Provincias;
    }
}
