/*
 * Keeps activity status rows: a deferred query for reading, an upsert that inserts when the ID is
 * 0 or unknown, and a deactivation that sets Estado to false instead of deleting the row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEstadoActividadRepository : IEstadoActividadRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EstadoActividad> EstadoActividad => context.EstadoActividad;

        public void GuardarEstadoActividad(EstadoActividad estadoActividad)
        {
            EstadoActividad dbEntry = estadoActividad.EstadoActividadID == 0 ? null : context.EstadoActividad.Find(estadoActividad.EstadoActividadID);
            if (dbEntry == null) context.EstadoActividad.Add(estadoActividad);
            else context.Entry(dbEntry).CurrentValues.SetValues(estadoActividad);
            context.SaveChanges();
        }

        /// <summary>
        /// An unknown ID is ignored silently: no exception is thrown and SaveChanges is not called.
        /// </summary>
        public void InactivarEstadoActividad(int estadoActividadId)
        {
            EstadoActividad dbEntry = context.EstadoActividad.Find(estadoActividadId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
