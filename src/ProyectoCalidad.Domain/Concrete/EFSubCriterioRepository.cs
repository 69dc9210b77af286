/*
 * Reads subcriteria and criteria and saves SubCriterio rows through one EFDbContext per repository
 * instance. Saving inserts when the ID is 0 or unknown, and otherwise updates the tracked row.
 * InactivarSubCriterio clears Estado instead of removing the row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSubCriterioRepository : ISubCriterioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<SubCriterio> SubCriterios => context.SubCriterio;

        public IQueryable<Criterio> Criterios => context.Criterio;

        public void GuardarSubCriterio(SubCriterio subCriterio)
        {
            SubCriterio dbEntry = subCriterio.SubCriterioID == 0 ? null : context.SubCriterio.Find(subCriterio.SubCriterioID);
            if (dbEntry == null) context.SubCriterio.Add(subCriterio);
            else context.Entry(dbEntry).CurrentValues.SetValues(subCriterio);
            context.SaveChanges();
        }

        public void InactivarSubCriterio(int subCriterioId)
        {
            // An unknown ID is ignored and nothing is saved.
            SubCriterio dbEntry = context.SubCriterio.Find(subCriterioId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
