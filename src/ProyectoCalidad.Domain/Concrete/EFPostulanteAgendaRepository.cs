/*
 * Manages applicant-agenda links, exposing them with agendas and applicant institutions as
 * deferred queries on one context, so they can be combined in a single query. Saving inserts or
 * updates by key, and deactivation keeps the row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPostulanteAgendaRepository : IPostulanteAgendaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<PostulantesAgenda> PostulantesAgenda => context.PostulantesAgenda;

        public IQueryable<Agendas> Agendas => context.Agendas;

        public IQueryable<InstitucionPostulante> Postulantes => context.InstitucionPostulante;

        public void GuardarPostulantesAgenda(PostulantesAgenda postulanteAgenda)
        {
            // PostulanteAgendaID 0 skips the lookup; a nonzero ID with no stored row is inserted
            // as well.
            PostulantesAgenda dbEntry = postulanteAgenda.PostulanteAgendaID == 0 ? null : context.PostulantesAgenda.Find(postulanteAgenda.PostulanteAgendaID);
            if (dbEntry == null) context.PostulantesAgenda.Add(postulanteAgenda);
            else context.Entry(dbEntry).CurrentValues.SetValues(postulanteAgenda);
            context.SaveChanges();
        }

        /// <summary>
        /// Sets Estado to false and saves only when the row exists.
        /// </summary>
        public void InactivarPostulantesAgenda(int postulanteAgendaId)
        {
            PostulantesAgenda dbEntry = context.PostulantesAgenda.Find(postulanteAgendaId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
