/*
 * Contract for EstadoActividad records: query, save and deactivate. Unlike most sibling
 * repositories, neither write takes a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEstadoActividadRepository
    {
        IQueryable<EstadoActividad> EstadoActividad { get; }
        void GuardarEstadoActividad(EstadoActividad estadoActividad);
        void InactivarEstadoActividad(int estadoActividadId);
    }
}
