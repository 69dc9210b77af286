/*
 * Exposes premio, agenda and premio-type sets as deferred queries and changes Premio rows, all
 * through one EFDbContext per repository instance. GuardarPremio inserts or updates by ID.
 * CambiarEstadoAsync and InactivarPremio only change the Estado flag.
 */
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPremioRepository : IPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Premio> Premio => context.Premio;

        public IQueryable<Agendas> Agendas => context.Agendas;

        public IQueryable<TipoPremio> TipoPremio => context.TipoPremio;

        /// <summary>
        /// A null premioId matches no row, so the result is null.
        /// </summary>
        public Premio GetPremioGetById(int? premioId) => context.Premio.FirstOrDefault(p => p.PremioID == premioId);

        /// <summary>
        /// Returns false when no premio matches, and true after flipping Estado and saving. For
        /// example, a premio with Estado true ends with Estado false.
        /// </summary>
        public async Task<bool> CambiarEstadoAsync(int? premioId)
        {
            Premio premio = context.Premio.FirstOrDefault(p => p.PremioID == premioId);
            if (premio == null) return false;
            premio.Estado = !premio.Estado;
            await context.SaveChangesAsync().ConfigureAwait(false);
            return true;
        }

        public void GuardarPremio(Premio premio, string userId)
        {
            Premio dbEntry = premio.PremioID == 0 ? null : context.Premio.Find(premio.PremioID);
            if (dbEntry == null) context.Premio.Add(premio);
            else context.Entry(dbEntry).CurrentValues.SetValues(premio);
            context.SaveChanges();
        }

        public void InactivarPremio(int premioId, string userId)
        {
            // An unknown ID leaves the database untouched and raises no error.
            Premio dbEntry = context.Premio.Find(premioId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
