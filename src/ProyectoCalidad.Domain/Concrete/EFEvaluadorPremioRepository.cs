/*
 * Manages evaluator-to-prize rows and lists the prizes a user is assigned to evaluate. Saving
 * inserts or updates by key, and deactivation clears IsActive rather than the Estado flag the
 * other repositories use. The prize lists are built with a correlated subquery, so each prize
 * appears at most once however many assignment rows the user has for it.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEvaluadorPremioRepository : IEvaluadorPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EvaluadorPremio> EvaluadoresPorPremio => context.EvaluadorPremio;

        public EvaluadorPremio GetEvaluadorPremioById(int? evaluadorPremioId) =>
            context.EvaluadorPremio.FirstOrDefault(e => e.EvaluadorPremioID == evaluadorPremioId);

        public void GuardarEvaluadorPremio(EvaluadorPremio evaluadorPremio, string userId)
        {
            EvaluadorPremio dbEntry = evaluadorPremio.EvaluadorPremioID == 0 ? null : context.EvaluadorPremio.Find(evaluadorPremio.EvaluadorPremioID);
            if (dbEntry == null) context.EvaluadorPremio.Add(evaluadorPremio);
            else context.Entry(dbEntry).CurrentValues.SetValues(evaluadorPremio);
            context.SaveChanges();
        }

        public void InactivarEvaluadorPremio(int evaluadorPremioId, string userId)
        {
            EvaluadorPremio dbEntry = context.EvaluadorPremio.Find(evaluadorPremioId);
            if (dbEntry != null)
            {
                dbEntry.IsActive = false;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Returns every prize that has at least one EvaluadorPremio row for this user, whatever
        /// its IsActive value; the query runs immediately.
        /// </summary>
        public List<Premio> EvaluadoresInternosPremio(string usuarioId) =>
            context.Premio.Where(p => context.EvaluadorPremio.Any(e => e.UsuarioID == usuarioId && e.PremioID == p.PremioID)).ToList();

        public List<Premio> EvaluadoresExternosPremio(string usuarioId) =>
            context.Premio.Where(p => context.EvaluadorPremio.Any(e => e.UsuarioID == usuarioId && e.PremioID == p.PremioID)).ToList();
    }
}
