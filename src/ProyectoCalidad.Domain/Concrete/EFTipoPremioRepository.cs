/*
 * Reads TipoPremio rows and saves or deactivates them through an EFDbContext created with each
 * repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFTipoPremioRepository : ITipoPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<TipoPremio> TipoPremio => context.TipoPremio;

        public void GuardarTipoPremio(TipoPremio tipoPremio)
        {
            // An ID of 0 skips the lookup and inserts. A stored row receives every scalar value of
            // the argument, including Estado.
            TipoPremio dbEntry = tipoPremio.TipoPremioID == 0 ? null : context.TipoPremio.Find(tipoPremio.TipoPremioID);
            if (dbEntry == null) context.TipoPremio.Add(tipoPremio);
            else context.Entry(dbEntry).CurrentValues.SetValues(tipoPremio);
            context.SaveChanges();
        }

        public void InactivarTipoPremio(int tipoPremioId)
        {
            // Deactivating clears Estado and leaves the row in place. An unknown ID saves nothing.
            TipoPremio dbEntry = context.TipoPremio.Find(tipoPremioId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
