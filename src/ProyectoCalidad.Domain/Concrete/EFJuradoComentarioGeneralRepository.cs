/*
 * Reads and saves general jury comments through a context owned by this instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFJuradoComentarioGeneralRepository : IJuradoComentarioGeneralRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<JuradoComentarioGeneral> Juradocomentarios => context.JuradoComentarioGeneral;

        /// <summary>
        /// FirstOrDefault returns null for an unknown ID; unlike Find, it always queries the
        /// database rather than checking tracked entities first.
        /// </summary>
        public JuradoComentarioGeneral GetJuradoComentarioGeneral(int? id) =>
            context.JuradoComentarioGeneral.FirstOrDefault(j => j.JuradoComentarioGeneralID == id);

        public void GuardarJuradoComentarioGeneral(JuradoComentarioGeneral comentario)
        {
            // ID 0 or an unknown ID inserts the comment; otherwise the tracked row takes the
            // argument's scalar values.
            JuradoComentarioGeneral dbEntry = comentario.JuradoComentarioGeneralID == 0 ? null : context.JuradoComentarioGeneral.Find(comentario.JuradoComentarioGeneralID);
            if (dbEntry == null) context.JuradoComentarioGeneral.Add(comentario);
            else context.Entry(dbEntry).CurrentValues.SetValues(comentario);
            context.SaveChanges();
        }
    }
}
