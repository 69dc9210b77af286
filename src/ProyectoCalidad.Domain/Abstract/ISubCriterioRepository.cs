/*
 * Contract for subcriteria that also exposes criteria as a queryable, with save and deactivate
 * calls taking no userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ISubCriterioRepository
    {
        IQueryable<SubCriterio> SubCriterios { get; }
        IQueryable<Criterio> Criterios { get; }
        void GuardarSubCriterio(SubCriterio subCriterio);
        void InactivarSubCriterio(int subCriterioId);
    }
}
