/*
 * Contract for guides with their criteria, subcriteria and examples, offering lookup by nullable
 * id, save and deactivate. It extends IDisposable, so holders are expected to dispose it.
 */
using System;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaRepository : IDisposable
    {
        IQueryable<Guia> Guias { get; }
        IQueryable<Criterio> Criterios { get; }
        IQueryable<SubCriterio> SubCriterios { get; }
        IQueryable<Ejemplo> Ejemplos { get; }
        Guia GetGuiaById(int? guiaId);
        void GuardarGuia(Guia guia);
        void InactivarGuia(int guiaId);
    }
}
