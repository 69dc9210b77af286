/*
 * Reads and saves ApplicationUser rows from the Identity Users set of an EFDbContext created with
 * each repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFUsuariosRepository : IUsuariosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<ApplicationUser> Usuarios => context.Users;

        public ApplicationUser GetUsuariosById(string userId) => context.Users.Find(userId);

        public void GuardarUsuarios(ApplicationUser usuario)
        {
            // The lookup always runs on Id with no zero check. A user whose Id is not stored is
            // added, and an existing one has its values overwritten.
            ApplicationUser dbEntry = context.Users.Find(usuario.Id);
            if (dbEntry == null) context.Users.Add(usuario);
            else context.Entry(dbEntry).CurrentValues.SetValues(usuario);
            context.SaveChanges();
        }
    }
}
