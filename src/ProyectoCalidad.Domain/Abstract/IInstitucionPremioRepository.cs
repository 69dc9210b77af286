/*
 * Contract for InstitucionPremio records: query, lookup by id and save. It extends IDisposable, so
 * holders dispose it when done.
 */
using System;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPremioRepository : IDisposable
    {
        IQueryable<InstitucionPremio> Instituciones { get; }
        InstitucionPremio GetInstitucionById(int id);
        void GuardarInstitucion(InstitucionPremio institucion);
    }
}
