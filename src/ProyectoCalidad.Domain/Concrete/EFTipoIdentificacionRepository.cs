/*
 * Implements ITipoIdentificacionRepository around a context created with each repository instance.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFTipoIdentificacionRepository : ITipoIdentificacionRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
