/*
 * Reads and saves jury PIMP scores through a context owned by this instance, looking rows up by
 * key with Find.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantePuntuacionPimpRepository : IGuiaPostulantePuntuacionPimpRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantePuntuacionPimp> JuradoPimpPuntuaciones => context.GuiaPostulantePuntuacionPimp;

        public GuiaPostulantePuntuacionPimp GetJuradoPimpPuntuacionById(int id) => context.GuiaPostulantePuntuacionPimp.Find(id);

        public void GuardarJuradoPimpPuntuacion(GuiaPostulantePuntuacionPimp puntuacion, string userId)
        {
            // Unlike the PPC score repository, nothing is merged: every scalar value sent by the
            // caller, zeros and creation data included, overwrites the stored values.
            GuiaPostulantePuntuacionPimp dbEntry = puntuacion.GuiaPostulantePuntuacionPimpID == 0 ? null : context.GuiaPostulantePuntuacionPimp.Find(puntuacion.GuiaPostulantePuntuacionPimpID);
            if (dbEntry == null) context.GuiaPostulantePuntuacionPimp.Add(puntuacion);
            else context.Entry(dbEntry).CurrentValues.SetValues(puntuacion);
            context.SaveChanges();
        }
    }
}
