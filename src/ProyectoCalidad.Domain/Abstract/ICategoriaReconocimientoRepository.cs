/*
 * Read-only contract exposing CategoriaReconocimiento records as a queryable set that callers can
 * filter.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ICategoriaReconocimientoRepository
    {
        IQueryable<CategoriaReconocimiento> CategoriaReconocimiento { get; }
    }
}
