/*
 * Read-only Entity Framework implementation that exposes the CategoriaReconocimiento set of a
 * context owned by each repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCategoriaReconocimientoRepository : ICategoriaReconocimientoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<CategoriaReconocimiento> CategoriaReconocimiento => context.CategoriaReconocimiento;
    }
}
