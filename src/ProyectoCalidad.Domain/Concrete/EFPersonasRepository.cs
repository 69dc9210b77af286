/*
 * Reads people, guides and roles, and saves or deactivates people, all through one context per
 * repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPersonasRepository : IPersonasRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Personas> Personas => context.Personas;

        public IQueryable<Guia> Guia => context.Guia;

        public IQueryable<ApplicationRole> Roles => context.Roles;

        public void GuardarPersona(Personas persona)
        {
            // ID 0 or an unknown ID inserts; otherwise scalar values are copied onto the tracked
            // row.
            Personas dbEntry = persona.PersonaID == 0 ? null : context.Personas.Find(persona.PersonaID);
            if (dbEntry == null) context.Personas.Add(persona);
            else context.Entry(dbEntry).CurrentValues.SetValues(persona);
            context.SaveChanges();
        }

        /// <summary>
        /// Soft delete: the row stays and Estado becomes false; an unknown ID does nothing.
        /// </summary>
        public void InactivarPersona(int personaId)
        {
            Personas dbEntry = context.Personas.Find(personaId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
