/*
 * Reads guides with their criteria, subcriteria and examples, and saves or soft-deletes guides.
 * Everything runs on a context owned by this instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaRepository : IGuiaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Guia> Guias => context.Guia;

        public IQueryable<Criterio> Criterios => context.Criterio;

        public IQueryable<SubCriterio> SubCriterios => context.SubCriterio;

        public IQueryable<Ejemplo> Ejemplos => context.Ejemplo;

        /// <summary>
        /// Returns the first guide whose GuiaID equals the argument, or null when none matches.
        /// </summary>
        public Guia GetGuiaById(int? guiaId) => context.Guia.FirstOrDefault(g => g.GuiaID == guiaId);

        public void GuardarGuia(Guia guia)
        {
            Guia dbEntry = guia.GuiaID == 0 ? null : context.Guia.Find(guia.GuiaID);
            if (dbEntry == null) context.Guia.Add(guia);
            else context.Entry(dbEntry).CurrentValues.SetValues(guia);
            context.SaveChanges();
        }

        public void InactivarGuia(int guiaId)
        {
            Guia dbEntry = context.Guia.Find(guiaId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// After this call the context is disposed, so any property, query or save on this instance
        /// fails.
        /// </summary>
        public void Dispose() => context.Dispose();
    }
}
