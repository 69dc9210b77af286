/*
 * Reads award winners, materializing each list immediately with ToList, and saves one winner
 * asynchronously. GuardarAsync picks insert or update by Id, then reports success as a boolean
 * instead of letting data-layer errors escape.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGalardonadoRepository : IGalardonRepository
    {
        private EFDbContext context = new EFDbContext();

        public IEnumerable<Galardonado> GetAll => context.Galardonado.ToList();

        public IEnumerable<Galardonado> GetAllByPremioId(int? premioId) => context.Galardonado.Where(g => g.PremioID == premioId).ToList();

        public IEnumerable<Galardonado> GetAllByOrganismoId(int? organismoId) => context.Galardonado.Where(g => g.OrganismoID == organismoId).ToList();

        public IEnumerable<Galardonado> GetAllByVersion(string version) => context.Galardonado.Where(g => g.Version == version).ToList();

        public Galardonado GetById(int? id) => context.Galardonado.FirstOrDefault(g => g.Id == id);

        public async Task<bool> GuardarAsync(Galardonado galardonado)
        {
            Galardonado dbEntry = galardonado.Id == 0 ? null : context.Galardonado.Find(galardonado.Id);
            if (dbEntry == null) context.Galardonado.Add(galardonado);
            else context.Entry(dbEntry).CurrentValues.SetValues(galardonado);
            // EF update and validation exceptions derive from DataException, so they become false;
            // the failed changes remain tracked by this context and are sent again on its next
            // save.
            try
            {
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // caller's synchronization context.
                await context.SaveChangesAsync().ConfigureAwait(false);
                return true;
            }
            catch (DataException)
            {
                return false;
            }
        }
    }
}
