/*
 * Read-only contract exposing Municipios as one queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IMunicipioRepository
    {
        IQueryable<Municipios> Municipios { get; }
    }
}
