/*
 * Read contract for teams: a queryable set and lookup by a nullable team id.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEquiposRepository
    {
        IQueryable<Equipos> Equipos { get; }
        Equipos GetEquipoById(int? equipoId);
    }
}
