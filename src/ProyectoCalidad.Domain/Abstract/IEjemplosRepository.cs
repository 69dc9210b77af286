/*
 * Contract for Ejemplo upkeep that also exposes subcriteria and criteria, so callers can query all
 * three from one repository; save and deactivate take a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEjemplosRepository
    {
        IQueryable<Ejemplo> Ejemplo { get; }
        IQueryable<SubCriterio> SubCriterios { get; }
        IQueryable<Criterio> Criterios { get; }
        void GuardarEjemplo(Ejemplo ejemplo, string userId);
        void InactivarEjemplo(int ejemploId, string userId);
    }
}
