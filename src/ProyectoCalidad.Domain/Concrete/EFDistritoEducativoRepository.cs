/*
 * Exposes education district rows as a deferred query over this instance's own context, so nothing
 * is loaded until the caller enumerates it.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDistritoEducativoRepository : IDistritoEducativoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DistritoEducativo> DistritosEducativos => context.DistritoEducativo;
    }
}
