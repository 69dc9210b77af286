/*
 * Gives deferred queries over applicant guide rows and the guides, prizes, examples, evaluator
 * teams and prize people they relate to. All come from one context, so queries across them can be
 * combined into a single database call.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantesRepository : IGuiaPostulantesRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantes> GuiaPostulantes => context.GuiaPostulantes;

        public IQueryable<Guia> Guia => context.Guia;

        public IQueryable<Premio> Premio => context.Premio;

        public IQueryable<Ejemplo> Ejemplos => context.Ejemplo;

        public IQueryable<EquipoEvaluador> EquipoEvaluador => context.EquipoEvaluador;

        public IQueryable<PremioPersonas> PremioPersonas => context.PremioPersonas;

        public void GuardarGuiaPostulante(GuiaPostulantes guiaPostulante, string userId)
        {
            // Upsert by GuiaPostulanteID: 0 or an unknown ID inserts, otherwise scalar values
            // replace the tracked row's values.
            GuiaPostulantes dbEntry = guiaPostulante.GuiaPostulanteID == 0 ? null : context.GuiaPostulantes.Find(guiaPostulante.GuiaPostulanteID);
            if (dbEntry == null) context.GuiaPostulantes.Add(guiaPostulante);
            else context.Entry(dbEntry).CurrentValues.SetValues(guiaPostulante);
            context.SaveChanges();
        }
    }
}
