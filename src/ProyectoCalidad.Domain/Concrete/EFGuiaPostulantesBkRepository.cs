/*
 * Implements its repository interface with only a per-instance context and no members of its own.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantesBkRepository : IGuiaPostulantesBkRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
