/*
 * Reads examples, subcriteria and criteria, and saves or deactivates examples, all through one
 * context per repository instance. A save inserts or updates in one step, and deactivation keeps
 * the row, only clearing its Estado flag.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEjemplosRepository : IEjemplosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Ejemplo> Ejemplo => context.Ejemplo;

        public IQueryable<SubCriterio> SubCriterios => context.SubCriterio;

        public IQueryable<Criterio> Criterios => context.Criterio;

        public void GuardarEjemplo(Ejemplo ejemplo, string userId)
        {
            // An ID of 0, or one with no stored row, makes the entity an insert; otherwise its
            // scalar values are copied onto the tracked row.
            Ejemplo dbEntry = ejemplo.EjemploID == 0 ? null : context.Ejemplo.Find(ejemplo.EjemploID);
            if (dbEntry == null) context.Ejemplo.Add(ejemplo);
            else context.Entry(dbEntry).CurrentValues.SetValues(ejemplo);
            context.SaveChanges();
        }

        public void InactivarEjemplo(int ejemploId, string userId)
        {
            Ejemplo dbEntry = context.Ejemplo.Find(ejemploId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
