/*
 * Reads jury-to-institution assignments and saves them by insert or update.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFJuradoInstitucionRepository : IJuradoInstitucionRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<JuradoInstitucion> JuradoInstitucion => context.JuradoInstitucion;

        /// <summary>
        /// Lists every assignment of the applicant institution, materialized immediately, so later
        /// saves do not change the returned list.
        /// </summary>
        public IEnumerable<JuradoInstitucion> GetJuradoInstitucionByInstitucionId(int institucionPostulanteId) =>
            context.JuradoInstitucion.Where(j => j.InstitucionPostulanteID == institucionPostulanteId).ToList();

        /// <summary>
        /// Upserts by JuradoInstitucionID: 0 or an unknown ID inserts, otherwise scalar values
        /// replace the tracked row's, and one SaveChanges persists the result.
        /// </summary>
        public void GuardarEquipoJuradoLogger(JuradoInstitucion juradoInstitucion, string userId, string tabla, string campoId)
        {
            JuradoInstitucion dbEntry = juradoInstitucion.JuradoInstitucionID == 0 ? null : context.JuradoInstitucion.Find(juradoInstitucion.JuradoInstitucionID);
            if (dbEntry == null) context.JuradoInstitucion.Add(juradoInstitucion);
            else context.Entry(dbEntry).CurrentValues.SetValues(juradoInstitucion);
            context.SaveChanges();
        }
    }
}
