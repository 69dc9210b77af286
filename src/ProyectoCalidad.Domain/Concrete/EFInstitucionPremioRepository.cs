/*
 * Reads and saves award institutions through a context that belongs to this repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPremioRepository : IInstitucionPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<InstitucionPremio> Instituciones => context.InstitucionPremio;

        public InstitucionPremio GetInstitucionById(int id) => context.InstitucionPremio.Find(id);

        public void GuardarInstitucion(InstitucionPremio institucion)
        {
            // ID 0 or an unknown ID inserts; otherwise scalar values are copied onto the tracked
            // row before one SaveChanges.
            InstitucionPremio dbEntry = institucion.InstitucionPremioID == 0 ? null : context.InstitucionPremio.Find(institucion.InstitucionPremioID);
            if (dbEntry == null) context.InstitucionPremio.Add(institucion);
            else context.Entry(dbEntry).CurrentValues.SetValues(institucion);
            context.SaveChanges();
        }

        /// <summary>
        /// Disposing the context makes every later use of this instance fail.
        /// </summary>
        public void Dispose() => context.Dispose();
    }
}
