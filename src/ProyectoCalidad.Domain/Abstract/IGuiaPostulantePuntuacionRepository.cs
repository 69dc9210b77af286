/*
 * Contract for GuiaPostulantePuntuacion scores: one queryable set and a save call that receives a
 * userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantePuntuacionRepository
    {
        IQueryable<GuiaPostulantePuntuacion> GuiaPostulantePuntuacion { get; }
        void GuardarGuiaPostulantePuntuacion(GuiaPostulantePuntuacion puntuacion, string userId);
    }
}
