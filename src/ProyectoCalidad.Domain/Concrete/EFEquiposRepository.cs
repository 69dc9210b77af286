/*
 * Reads teams through a per-instance context; GetEquipoById returns the first team whose EquipoID
 * equals the argument, or null when none matches.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEquiposRepository : IEquiposRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Equipos> Equipos => context.Equipos;

        public Equipos GetEquipoById(int? equipoId) => context.Equipos.FirstOrDefault(e => e.EquipoID == equipoId);
    }
}
