/*
 * Implements the empty calendar contract, holding its own EFDbContext instance.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCalendarioRepository : ICalendarioRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
