// Stand-in for Microsoft.AspNet.Identity.EntityFramework: user and role stores over an EF DbContext.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }

        /// <summary>
        /// Role lookups cast the context to this stub's IdentityDbContext, so any other DbContext
        /// fails here with InvalidCastException; the library's store reads the role and user-role
        /// sets of any context.
        /// </summary>
        private IContextoRoles Roles
        {
            get { return (IContextoRoles)Context; }
        }

        public Task CreateAsync(TUser user)
        {
            Context.Set<TUser>().Add(user);
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task UpdateAsync(TUser user)
        {
            if (Context.Entry(user).State == EntityState.Detached)
                Context.Entry(user).State = EntityState.Modified;
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return Task.FromResult(Context.Set<TUser>().Find(userId));
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            var nombre = userName.ToUpper();
            return Task.FromResult(Context.Set<TUser>().FirstOrDefault(u => u.UserName.ToUpper() == nombre));
        }

        public Task SetPasswordHashAsync(TUser user, string passwordHash)
        {
            user.PasswordHash = passwordHash;
            return Task.FromResult(0);
        }

        public Task<string> GetPasswordHashAsync(TUser user)
        {
            return Task.FromResult(user.PasswordHash);
        }

        public Task AddToRoleAsync(TUser user, string roleName)
        {
            var rolId = Roles.BuscarRolId(roleName);
            if (rolId == null) throw new InvalidOperationException("No hay ningún rol llamado " + roleName + ".");
            Context.Set<IdentityUserRole>().Add(new IdentityUserRole { UserId = user.Id, RoleId = rolId });
            return Task.FromResult(0);
        }

        public Task<IList<string>> GetRolesAsync(TUser user)
        {
            return Task.FromResult(Roles.NombresDeRoles(user.Id));
        }

        public Task<bool> IsInRoleAsync(TUser user, string roleName)
        {
            var rolId = Roles.BuscarRolId(roleName);
            return Task.FromResult(rolId != null && Context.Set<IdentityUserRole>().Any(ur => ur.UserId == user.Id && ur.RoleId == rolId));
        }

        public void Dispose() { }
    }

    public class RoleStore<TRole> : IRoleStore<TRole, string> where TRole : IdentityRole
    {
        public RoleStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }

        public IQueryable<TRole> Roles
        {
            get { return Context.Set<TRole>(); }
        }

        public Task CreateAsync(TRole role)
        {
            Context.Set<TRole>().Add(role);
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task UpdateAsync(TRole role)
        {
            // When another instance with this Id is already tracked, its values are copied over;
            // the library marks the given role Modified, which EF rejects in that case.
            var cargado = Context.Set<TRole>().Local.FirstOrDefault(r => r.Id == role.Id);
            if (cargado != null && cargado != role)
                Context.Entry(cargado).CurrentValues.SetValues(role);
            else
                Context.Entry(role).State = EntityState.Modified;
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task DeleteAsync(TRole role)
        {
            Context.Set<TRole>().Remove(role);
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task<TRole> FindByIdAsync(string roleId)
        {
            return Task.FromResult(Context.Set<TRole>().Find(roleId));
        }

        public Task<TRole> FindByNameAsync(string roleName)
        {
            var nombre = roleName.ToUpper();
            return Task.FromResult(Context.Set<TRole>().FirstOrDefault(r => r.Name.ToUpper() == nombre));
        }

        public void Dispose() { }
    }
}
