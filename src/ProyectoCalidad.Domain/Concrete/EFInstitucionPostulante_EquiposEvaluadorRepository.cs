/*
 * Implements its repository interface with nothing but a context created per instance, and exposes
 * no members.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPostulante_EquiposEvaluadorRepository : IInstitucionPostulante_EquipoEvaluadorRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
