/*
 * Read-only contract exposing DPS records as one queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDPSRepository
    {
        IQueryable<DPS> DPS { get; }
    }
}
