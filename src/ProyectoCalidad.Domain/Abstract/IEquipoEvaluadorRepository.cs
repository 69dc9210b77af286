/*
 * Contract for EquipoEvaluador records: a queryable set, lookup by id, and listings by a nullable
 * team id or by applicant institution id. It also has save, remove and deactivate calls, each
 * taking a userId.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEquipoEvaluadorRepository
    {
        IQueryable<EquipoEvaluador> EquipoEvaluador { get; }
        EquipoEvaluador GetEquipoEvaluadorById(int equipoEvaluadorId);
        IEnumerable<EquipoEvaluador> GetEquipoEvaluadorByEquipoIDActivo(int? equipoId);
        IEnumerable<EquipoEvaluador> ListingEquipoEvaluadorByInstitucionesPostulantes(int institucionPostulanteId);
        void GuardarEquipoEvaluador(EquipoEvaluador equipoEvaluador, string userId);
        void RemoveEquipoEvaluador(int equipoEvaluadorId, string userId);
        void InactivarEquipoEvaluador(int equipoEvaluadorId, string userId);
    }
}
