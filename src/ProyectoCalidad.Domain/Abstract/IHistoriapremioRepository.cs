using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IHistoriapremioRepository
    {
        IQueryable<HistoriaPremio> HistoriaPremio { get; }
    }
}
