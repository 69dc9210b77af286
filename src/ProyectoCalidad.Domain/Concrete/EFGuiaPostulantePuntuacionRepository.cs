/*
 * Reads and saves applicant guide scores through a per-instance context.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantePuntuacionRepository : IGuiaPostulantePuntuacionRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantePuntuacion> GuiaPostulantePuntuacion => context.GuiaPostulantePuntuacion;

        public void GuardarGuiaPostulantePuntuacion(GuiaPostulantePuntuacion puntuacion, string userId)
        {
            // ID 0 or an unknown ID inserts; otherwise SetValues overwrites every scalar column of
            // the tracked row with the caller's values, zeros included.
            GuiaPostulantePuntuacion dbEntry = puntuacion.GuiaPostulantePuntuacionID == 0 ? null : context.GuiaPostulantePuntuacion.Find(puntuacion.GuiaPostulantePuntuacionID);
            if (dbEntry == null) context.GuiaPostulantePuntuacion.Add(puntuacion);
            else context.Entry(dbEntry).CurrentValues.SetValues(puntuacion);
            context.SaveChanges();
        }
    }
}
