/*
 * Reads applicant guide reports through a per-instance context.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFMemoriaGuiaPostulanteRepository : IMemoriaGuiaPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<MemoriaGuiaPostulante> Memorias => context.MemoriaGuiaPostulante;

        /// <summary>
        /// Picks, among the applicant's rows whose Estado is null, the one updated most recently;
        /// returns null when there is none.
        /// </summary>
        public MemoriaGuiaPostulante GetMemoriaByPostulanteId(int institucionPostulanteId) =>
            context.MemoriaGuiaPostulante.Where(m => m.InstitucionPostulanteID == institucionPostulanteId && m.Estado == null)
                .OrderByDescending(m => m.UltimaActualizacion).FirstOrDefault();
    }
}
