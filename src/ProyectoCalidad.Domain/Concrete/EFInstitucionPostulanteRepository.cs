/*
 * Handles applicant institutions: reads, lookup by key, a query limited to the last three prizes
 * of a type, a progress calculation, synchronous and asynchronous saves, and a status change. The
 * progress calculation works purely in memory on lists the caller supplies; every other member
 * uses this instance's context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPostulanteRepository : IInstitucionPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<InstitucionPostulante> InstitucionPostulantes => context.InstitucionPostulante;

        public IQueryable<Premio> Premios => context.Premio;

        public IQueryable<Guia> Guia => context.Guia;

        public InstitucionPostulante GetInstitucionPostulanteById(int id) => context.InstitucionPostulante.Find(id);

        /// <summary>
        /// Takes the three highest PremioIDs among prizes whose type has these Siglas, then returns
        /// a deferred query of applicants in those prizes. With fewer matching prizes it uses just
        /// those, and with none the result is empty.
        /// </summary>
        public IQueryable<InstitucionPostulante> InstitucionPostulantesUltimosTresPremios(string siglas)
        {
            List<int> premios = context.Premio.Where(p => p.TipoPremio.Siglas == siglas)
                .OrderByDescending(p => p.PremioID).Select(p => p.PremioID).Take(3).ToList();
            return context.InstitucionPostulante.Where(i => premios.Contains(i.PremioID));
        }

        /// <summary>
        /// For each criterion, in input order, computes the percentage of its applicant guide rows
        /// that have a non-empty Comentario. Example: 4 rows with 3 commented gives 75; 1 of 3
        /// gives about 33.33; no rows gives 0 instead of a division by zero.
        /// </summary>
        public List<ProgresBar> ProgressBar(List<Criterio> criterios, List<GuiaPostulantes> guiaPostulantes)
        {
            return criterios.Select(c =>
            {
                List<GuiaPostulantes> filas = guiaPostulantes.Where(g => g.CriterioID == c.CriterioID).ToList();
                int hechas = filas.Count(g => !string.IsNullOrEmpty(g.Comentario));
                return new ProgresBar { Criterio = c.Codigo, porcentaje = filas.Count == 0 ? 0 : 100f * hechas / filas.Count };
            }).ToList();
        }

        public void GuardarInstitucionPostulante(InstitucionPostulante institucionPostulante)
        {
            InstitucionPostulante dbEntry = institucionPostulante.InstitucionPostulanteID == 0 ? null : context.InstitucionPostulante.Find(institucionPostulante.InstitucionPostulanteID);
            if (dbEntry == null) context.InstitucionPostulante.Add(institucionPostulante);
            else context.Entry(dbEntry).CurrentValues.SetValues(institucionPostulante);
            context.SaveChanges();
        }

        public async Task SaveOneAsync(InstitucionPostulante institucionPostulante)
        {
            InstitucionPostulante dbEntry = institucionPostulante.InstitucionPostulanteID == 0 ? null : context.InstitucionPostulante.Find(institucionPostulante.InstitucionPostulanteID);
            if (dbEntry == null) context.InstitucionPostulante.Add(institucionPostulante);
            else context.Entry(dbEntry).CurrentValues.SetValues(institucionPostulante);
            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Estado here is a string, set to whatever the caller passes; an unknown ID is ignored
        /// without saving.
        /// </summary>
        public void CambiarEstado(int institucionPostulanteId, string estado, string userId)
        {
            InstitucionPostulante dbEntry = context.InstitucionPostulante.Find(institucionPostulanteId);
            if (dbEntry != null)
            {
                dbEntry.Estado = estado;
                context.SaveChanges();
            }
        }
    }
}
