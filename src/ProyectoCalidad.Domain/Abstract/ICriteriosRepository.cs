/*
 * Contract for criterion upkeep: queries over criteria and guides, with save and deactivate
 * operations that also receive a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ICriteriosRepository
    {
        IQueryable<Criterio> Criterios { get; }
        IQueryable<Guia> Guias { get; }
        void GuardarCriterio(Criterio criterio, string userId);
        void InactivarCriterio(int criterioId, string userId);
    }
}
