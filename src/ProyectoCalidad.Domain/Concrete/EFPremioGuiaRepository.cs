/*
 * Reads and saves PremioGuia rows through an EFDbContext created with each repository instance.
 * The by-premio query runs at once through ToList. GuardarPremioGuia inserts when the ID is 0 or
 * not found, and otherwise copies the incoming values onto the tracked row before saving.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPremioGuiaRepository : IPremioGuiaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IEnumerable<PremioGuia> GetPremioGuiaByPremioId(int premioId) => context.PremioGuia.Where(p => p.PremioID == premioId).ToList();

        public PremioGuia GetPremioGuiaById(int premioGuiaId) => context.PremioGuia.Find(premioGuiaId);

        public void GuardarPremioGuia(PremioGuia premioGuia)
        {
            PremioGuia dbEntry = premioGuia.PremioGuiaID == 0 ? null : context.PremioGuia.Find(premioGuia.PremioGuiaID);
            if (dbEntry == null) context.PremioGuia.Add(premioGuia);
            else context.Entry(dbEntry).CurrentValues.SetValues(premioGuia);
            context.SaveChanges();
        }
    }
}
