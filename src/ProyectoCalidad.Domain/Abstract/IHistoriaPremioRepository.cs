/*
 * Read-only contract exposing HistoriaPremio records as a queryable set.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IHistoriaPremioRepository
    {
        IQueryable<HistoriaPremio> HistoriaPremio { get; }
    }
}
