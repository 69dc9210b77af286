/*
 * Implements its repository interface, holding only a per-instance context and exposing no
 * members.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaDetalleRepository : IGuiaDetalleRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
