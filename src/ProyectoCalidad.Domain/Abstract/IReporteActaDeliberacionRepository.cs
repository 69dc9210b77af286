/*
 * Contract for ReporteActaDeliberacion records: listing by award id and lookup by nullable id. Its
 * save takes a table name and an id field name along with the userId.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IReporteActaDeliberacionRepository
    {
        IEnumerable<ReporteActaDeliberacion> GetReporteActaDeliberacionByPremioId(int premioId);
        ReporteActaDeliberacion GetReporteActaDeliberacionById(int? id);
        void GuardarReporteActaDeliberacion(ReporteActaDeliberacion acta, string userId, string tabla, string campoId);
    }
}
