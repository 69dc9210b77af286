/*
 * Read-only contract exposing Provincias as one queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IProvinciaRepository
    {
        IQueryable<Provincias> Provincias { get; }
    }
}
