/*
 * Contract for Identity users as ApplicationUser records: query, lookup by string id, and save.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IUsuariosRepository
    {
        IQueryable<ApplicationUser> Usuarios { get; }
        ApplicationUser GetUsuariosById(string userId);
        void GuardarUsuarios(ApplicationUser usuario);
    }
}
