/*
 * Entity Framework implementation for criteria and guides using one context per repository
 * instance. Each write calls SaveChanges before returning.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCriteriosRepository : ICriteriosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Criterio> Criterios => context.Criterio;

        public IQueryable<Guia> Guias => context.Guia;

        public void GuardarCriterio(Criterio criterio, string userId)
        {
            // Insert-or-update by id: 0 or a missing id inserts. A found row gets SetValues from
            // the passed criterion, so every matching scalar property is overwritten.
            Criterio dbEntry = criterio.CriterioID == 0 ? null : context.Criterio.Find(criterio.CriterioID);
            if (dbEntry == null) context.Criterio.Add(criterio);
            else context.Entry(dbEntry).CurrentValues.SetValues(criterio);
            context.SaveChanges();
        }

        public void InactivarCriterio(int criterioId, string userId)
        {
            Criterio dbEntry = context.Criterio.Find(criterioId);
            if (dbEntry != null)
            {
                // Soft deactivation: only Estado is cleared, whereas the agenda repository also
                // clears IsActive. An unknown id is ignored.
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
