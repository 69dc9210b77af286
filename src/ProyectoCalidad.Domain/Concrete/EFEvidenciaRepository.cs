/*
 * Reads evidence rows through a context owned by this instance; GetEvidenciaById uses Find, so it
 * returns null for an unknown key.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEvidenciaRepository : IEvidenciasRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Evidencia> Evidencias => context.Evidencia;

        public Evidencia GetEvidenciaById(int evidenciaId) => context.Evidencia.Find(evidenciaId);
    }
}
