/*
 * Read-only contract exposing DistritoEducativo records as one queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDistritoEducativoRepository
    {
        IQueryable<DistritoEducativo> DistritosEducativos { get; }
    }
}
