/*
 * Contract linking evaluators to awards: queries, lookup by nullable id, and save and deactivate
 * with a userId. It also returns two Premio lists for one user id, split between the Internos and
 * Externos methods.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEvaluadorPremioRepository
    {
        IQueryable<EvaluadorPremio> EvaluadoresPorPremio { get; }
        EvaluadorPremio GetEvaluadorPremioById(int? evaluadorPremioId);
        void GuardarEvaluadorPremio(EvaluadorPremio evaluadorPremio, string userId);
        void InactivarEvaluadorPremio(int evaluadorPremioId, string userId);
        List<Premio> EvaluadoresInternosPremio(string usuarioId);
        List<Premio> EvaluadoresExternosPremio(string usuarioId);
    }
}
