/*
 * Contract for GuiaPostulantePuntuacionPPC scores: a queryable Lista and a Guardar call without a
 * userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantePuntuacionPPCRepository
    {
        IQueryable<GuiaPostulantePuntuacionPPC> Lista { get; }
        void Guardar(GuiaPostulantePuntuacionPPC puntuacion);
    }
}
