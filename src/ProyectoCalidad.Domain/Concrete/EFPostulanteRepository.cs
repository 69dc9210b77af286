/*
 * Reads and saves Postulante rows through one EFDbContext created with each repository instance.
 * Postulantes returns a deferred query. The filtered lookup runs at once and loads each
 * applicant's Usuario. SaveOneAsync inserts or updates depending on the key.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPostulanteRepository : IPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Postulante> Postulantes => context.Postulante;

        /// <summary>
        /// Include loads Usuario with each row, which the filter on its InstitucionPublicaID needs.
        /// ToList runs the query before returning. With a null premioId, no row matches.
        /// </summary>
        public IEnumerable<Postulante> PostulantesByPremioIdAndInstitucionId(int? premioId, int institucionId) =>
            context.Postulante.Include(p => p.Usuario)
                .Where(p => p.PremioID == premioId && p.Usuario.InstitucionPublicaID == institucionId).ToList();

        public async Task SaveOneAsync(Postulante postulante)
        {
            // An ID of 0 marks a new applicant, so Find is skipped. A nonzero ID that Find cannot
            // locate also falls through to Add.
            Postulante dbEntry = postulante.PostulanteID == 0 ? null : context.Postulante.Find(postulante.PostulanteID);
            if (dbEntry == null) context.Postulante.Add(postulante);
            else context.Entry(dbEntry).CurrentValues.SetValues(postulante);
            await context.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
