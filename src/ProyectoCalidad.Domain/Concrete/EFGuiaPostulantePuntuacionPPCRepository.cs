/*
 * Reads and saves applicant guide PPC scores, merging partial updates with the stored row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantePuntuacionPPCRepository : IGuiaPostulantePuntuacionPPCRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantePuntuacionPPC> Lista => context.GuiaPostulantePuntuacionPPC;

        public void Guardar(GuiaPostulantePuntuacionPPC puntuacion)
        {
            GuiaPostulantePuntuacionPPC dbEntry = puntuacion.GuiaPostulantePuntuacionPPCID == 0 ? null : context.GuiaPostulantePuntuacionPPC.Find(puntuacion.GuiaPostulantePuntuacionPPCID);
            if (dbEntry == null) context.GuiaPostulantePuntuacionPPC.Add(puntuacion);
            else
            {
                // Pre and Post are saved by separate actions: a score left at 0 keeps the stored one.
                if (puntuacion.PuntuacionPostulantePre == 0) puntuacion.PuntuacionPostulantePre = dbEntry.PuntuacionPostulantePre;
                // Example: stored Pre 8, Post 6; incoming Pre 0, Post 7 saves Pre 8, Post 7. The
                // incoming object itself is changed, and an update can never set a stored score
                // back to 0.
                if (puntuacion.PuntuacionPostulantePost == 0) puntuacion.PuntuacionPostulantePost = dbEntry.PuntuacionPostulantePost;
                // Creacion always comes from the stored row, so an update cannot overwrite the
                // creation value with whatever the caller sent.
                puntuacion.Creacion = dbEntry.Creacion;
                context.Entry(dbEntry).CurrentValues.SetValues(puntuacion);
            }
            context.SaveChanges();
        }
    }
}
