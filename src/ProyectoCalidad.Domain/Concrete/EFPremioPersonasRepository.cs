/*
 * Implements IPremioPersonasRepository around a context created with each instance.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPremioPersonasRepository : IPremioPersonasRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
