/*
 * Contract for awards that also exposes agendas and award types as queryables. It offers lookup by
 * nullable id, an asynchronous state change returning bool, and save and deactivate calls taking a
 * userId.
 */
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioRepository
    {
        IQueryable<Premio> Premio { get; }
        IQueryable<Agendas> Agendas { get; }
        IQueryable<TipoPremio> TipoPremio { get; }
        Premio GetPremioGetById(int? premioId);
        Task<bool> CambiarEstadoAsync(int? premioId);
        void GuardarPremio(Premio premio, string userId);
        void InactivarPremio(int premioId, string userId);
    }
}
