/*
 * Contract for award types: query, save, and deactivate by id, with no userId on the writes.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ITipoPremioRepository
    {
        IQueryable<TipoPremio> TipoPremio { get; }
        void GuardarTipoPremio(TipoPremio tipoPremio);
        void InactivarTipoPremio(int tipoPremioId);
    }
}
