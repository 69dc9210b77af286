/*
 * Entity Framework agenda storage. Each instance owns its own EFDbContext, and saves insert or
 * update by id before committing.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFAgendasRepository : IAgendasRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Agendas> Agendas => context.Agendas;

        public Agendas GetAgendaById(int agendaId) => context.Agendas.Find(agendaId);

        public void GuardarAgenda(Agendas agenda, string userId)
        {
            // Id 0 skips the lookup and inserts. A nonzero id that is not found also inserts,
            // while a found row gets the new values copied in.
            Agendas dbEntry = agenda.AgendaID == 0 ? null : context.Agendas.Find(agenda.AgendaID);
            if (dbEntry == null) context.Agendas.Add(agenda);
            else context.Entry(dbEntry).CurrentValues.SetValues(agenda);
            context.SaveChanges();
        }

        public void InactivarAgendas(int agendaId, string userId)
        {
            Agendas dbEntry = context.Agendas.Find(agendaId);
            if (dbEntry != null)
            {
                // Clears both IsActive and Estado. An unknown id changes nothing and saves
                // nothing.
                dbEntry.IsActive = dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
