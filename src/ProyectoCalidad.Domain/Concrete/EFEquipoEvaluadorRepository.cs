/*
 * Manages evaluator team assignment rows: lookups by key, by team (active rows only) and by
 * applicant institution, plus save, hard delete and soft deactivation. All work goes through a
 * context owned by this instance, so Find reuses entities it already tracks. Deactivated rows drop
 * out of the by-team list but still appear in the by-institution list.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEquipoEvaluadorRepository : IEquipoEvaluadorRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EquipoEvaluador> EquipoEvaluador => context.EquipoEvaluador;

        public EquipoEvaluador GetEquipoEvaluadorById(int equipoEvaluadorId) => context.EquipoEvaluador.Find(equipoEvaluadorId);

        /// <summary>
        /// ToList runs the query at once, so the caller gets a snapshot that later saves do not
        /// change.
        /// </summary>
        public IEnumerable<EquipoEvaluador> GetEquipoEvaluadorByEquipoIDActivo(int? equipoId) =>
            context.EquipoEvaluador.Where(e => e.EquipoID == equipoId && e.Estado).ToList();

        public IEnumerable<EquipoEvaluador> ListingEquipoEvaluadorByInstitucionesPostulantes(int institucionPostulanteId) =>
            context.EquipoEvaluador.Where(e => e.InstitucionPostulanteID == institucionPostulanteId).ToList();

        public void GuardarEquipoEvaluador(EquipoEvaluador equipoEvaluador, string userId)
        {
            EquipoEvaluador dbEntry = equipoEvaluador.EquipoEvaluadorID == 0 ? null : context.EquipoEvaluador.Find(equipoEvaluador.EquipoEvaluadorID);
            if (dbEntry == null) context.EquipoEvaluador.Add(equipoEvaluador);
            else context.Entry(dbEntry).CurrentValues.SetValues(equipoEvaluador);
            context.SaveChanges();
        }

        /// <summary>
        /// Deletes the row outright, unlike InactivarEquipoEvaluador; an unknown ID does nothing
        /// and saves nothing.
        /// </summary>
        public void RemoveEquipoEvaluador(int equipoEvaluadorId, string userId)
        {
            EquipoEvaluador dbEntry = context.EquipoEvaluador.Find(equipoEvaluadorId);
            if (dbEntry != null)
            {
                context.EquipoEvaluador.Remove(dbEntry);
                context.SaveChanges();
            }
        }

        public void InactivarEquipoEvaluador(int equipoEvaluadorId, string userId)
        {
            EquipoEvaluador dbEntry = context.EquipoEvaluador.Find(equipoEvaluadorId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
