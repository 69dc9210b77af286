/*
 * Reads and saves RegistroOrganismo rows and keeps the linked Organismo's state in step, through
 * one EFDbContext per instance that Dispose releases. Saving inserts when the ID is 0 or not
 * found, and otherwise overwrites the tracked row's values.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFRegistroOrganismoRepository : IRegistroOrganismoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<RegistroOrganismo> RegistroOrganismoLista => context.RegistroOrganismo;

        public RegistroOrganismo GetRegistroOrganismoById(int id) => context.RegistroOrganismo.Find(id);

        public void GuardarRegistroOrganismo(RegistroOrganismo registro)
        {
            RegistroOrganismo dbEntry = registro.RegistroOrganismoID == 0 ? null : context.RegistroOrganismo.Find(registro.RegistroOrganismoID);
            if (dbEntry == null) context.RegistroOrganismo.Add(registro);
            else context.Entry(dbEntry).CurrentValues.SetValues(registro);
            context.SaveChanges();
        }

        /// <summary>
        /// Nothing is saved when the registration is missing. A missing Organismo still lets the
        /// registration's new Estado be saved. Both changes sit in the same context, so one
        /// SaveChanges persists them together.
        /// </summary>
        public void CambiarEstadoOrganismo(int registroOrganismoId, string estado, string userId)
        {
            RegistroOrganismo registro = context.RegistroOrganismo.Find(registroOrganismoId);
            if (registro == null) return;
            registro.Estado = estado;
            Organismo organismo = context.Organismo.Find(registro.OrganismoID);
            if (organismo != null)
            {
                organismo.Estado = estado;
                organismo.UsuarioUltModificacion = userId;
            }
            context.SaveChanges();
        }

        public void Dispose() => context.Dispose();
    }
}
