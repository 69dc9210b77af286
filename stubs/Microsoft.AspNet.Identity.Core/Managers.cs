// Stand-in for Microsoft.AspNet.Identity.Core: UserManager and RoleManager over their stores.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser> : IDisposable where TUser : class, IUser
    {
        public UserManager(IUserStore<TUser> store)
        {
            Store = store;
            PasswordHasher = new PasswordHasher();
        }

        protected IUserStore<TUser> Store { get; private set; }
        public PasswordHasher PasswordHasher { get; set; }

        public virtual Task<TUser> FindByNameAsync(string userName)
        {
            return Store.FindByNameAsync(userName);
        }

        public virtual async Task<bool> CheckPasswordAsync(TUser user, string password)
        {
            if (user == null) return false;
            var hash = await Store.GetPasswordHashAsync(user);
            return PasswordHasher.VerifyHashedPassword(hash, password) == PasswordVerificationResult.Success;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            // The six-character minimum is fixed in code here; the library applies it through a
            // replaceable PasswordValidator, whose default is the same length check.
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                return IdentityResult.Failed("La contraseña necesita 6 caracteres o más.");
            // Only a blank user name is turned away here; the library's default user validator
            // also rejects names with characters other than letters, digits, @, _ and the dot.
            if (string.IsNullOrWhiteSpace(user.UserName))
                return IdentityResult.Failed("Escriba un nombre de usuario.");
            if (await Store.FindByNameAsync(user.UserName) != null)
                return IdentityResult.Failed("Otro usuario ya se llama " + user.UserName + ".");
            await Store.SetPasswordHashAsync(user, PasswordHasher.HashPassword(password));
            await Store.CreateAsync(user);
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> AddToRoleAsync(string userId, string role)
        {
            var user = await BuscarUsuario(userId);
            if (await Store.IsInRoleAsync(user, role))
                return IdentityResult.Failed("El usuario ya tenía ese rol.");
            await Store.AddToRoleAsync(user, role);
            await Store.UpdateAsync(user);
            return IdentityResult.Success;
        }

        public virtual async Task<bool> IsInRoleAsync(string userId, string role)
        {
            return await Store.IsInRoleAsync(await BuscarUsuario(userId), role);
        }

        public virtual async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            identity.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "ASP.NET Identity"));
            foreach (var rol in await Store.GetRolesAsync(user))
                identity.AddClaim(new Claim(ClaimTypes.Role, rol));
            return identity;
        }

        private async Task<TUser> BuscarUsuario(string userId)
        {
            var user = await Store.FindByIdAsync(userId);
            if (user == null) throw new InvalidOperationException("No hay ningún usuario con ese identificador.");
            return user;
        }

        public void Dispose()
        {
            Store.Dispose();
        }
    }

    public static class UserManagerExtensions
    {
        public static bool IsInRole<TUser>(this UserManager<TUser> manager, string userId, string role) where TUser : class, IUser
        {
            return Task.Run(() => manager.IsInRoleAsync(userId, role)).GetAwaiter().GetResult();
        }

        public static IdentityResult AddToRole<TUser>(this UserManager<TUser> manager, string userId, string role) where TUser : class, IUser
        {
            return Task.Run(() => manager.AddToRoleAsync(userId, role)).GetAwaiter().GetResult();
        }
    }

    public class RoleManager<TRole> : IDisposable where TRole : class, IRole
    {
        public RoleManager(IRoleStore<TRole, string> store)
        {
            Store = store;
        }

        protected IRoleStore<TRole, string> Store { get; private set; }

        public virtual IQueryable<TRole> Roles { get { return Store.Roles; } }

        public virtual async Task<IdentityResult> CreateAsync(TRole role)
        {
            var resultado = await Validar(role);
            if (resultado.Succeeded) await Store.CreateAsync(role);
            return resultado;
        }

        public virtual async Task<IdentityResult> UpdateAsync(TRole role)
        {
            var resultado = await Validar(role);
            if (resultado.Succeeded) await Store.UpdateAsync(role);
            return resultado;
        }

        public virtual async Task<IdentityResult> DeleteAsync(TRole role)
        {
            await Store.DeleteAsync(role);
            return IdentityResult.Success;
        }

        public virtual Task<TRole> FindByIdAsync(string roleId)
        {
            return Store.FindByIdAsync(roleId);
        }

        private async Task<IdentityResult> Validar(TRole role)
        {
            if (string.IsNullOrWhiteSpace(role.Name))
                return IdentityResult.Failed("Escriba el nombre del rol.");
            var otro = await Store.FindByNameAsync(role.Name);
            if (otro != null && otro.Id != role.Id)
                return IdentityResult.Failed("Otro rol ya se llama " + role.Name + ".");
            return IdentityResult.Success;
        }

        public void Dispose()
        {
            Store.Dispose();
        }
    }
}
