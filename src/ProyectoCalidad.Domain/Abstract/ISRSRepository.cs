/*
 * Read-only contract exposing SRS records as one queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ISRSRepository
    {
        IQueryable<SRS> SRS { get; }
    }
}
