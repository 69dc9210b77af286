/*
 * Implements its repository interface with just a per-instance context and no members.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFMessageRepository : IMessagesRepository
    {
        private EFDbContext context = new EFDbContext();
    }
}
