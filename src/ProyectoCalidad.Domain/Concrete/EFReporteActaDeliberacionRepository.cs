/*
 * Lists, looks up and saves ReporteActaDeliberacion rows through an EFDbContext created with each
 * repository instance. Listing by premio runs the query at once. Saving inserts when the ID is 0
 * or not found, and otherwise copies the incoming values onto the tracked row.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFReporteActaDeliberacionRepository : IReporteActaDeliberacionRepository
    {
        private EFDbContext context = new EFDbContext();

        public IEnumerable<ReporteActaDeliberacion> GetReporteActaDeliberacionByPremioId(int premioId) =>
            context.ReporteActaDeliberacion.Where(r => r.PremioID == premioId).ToList();

        /// <summary>
        /// A null id matches no row and gives null.
        /// </summary>
        public ReporteActaDeliberacion GetReporteActaDeliberacionById(int? id) =>
            context.ReporteActaDeliberacion.FirstOrDefault(r => r.ReporteActaDeliberacionID == id);

        public void GuardarReporteActaDeliberacion(ReporteActaDeliberacion acta, string userId, string tabla, string campoId)
        {
            // SetValues copies scalar properties such as PremioID by name, so the Premio
            // navigation on acta is not applied to a stored row.
            ReporteActaDeliberacion dbEntry = acta.ReporteActaDeliberacionID == 0 ? null : context.ReporteActaDeliberacion.Find(acta.ReporteActaDeliberacionID);
            if (dbEntry == null) context.ReporteActaDeliberacion.Add(acta);
            else context.Entry(dbEntry).CurrentValues.SetValues(acta);
            context.SaveChanges();
        }
    }
}
