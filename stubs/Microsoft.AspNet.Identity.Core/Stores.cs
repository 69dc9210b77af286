// Stand-in for Microsoft.AspNet.Identity.Core: user/role contracts and the store interfaces the managers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser
    {
        string Id { get; }
        string UserName { get; set; }
    }

    public interface IRole
    {
        string Id { get; }
        string Name { get; set; }
    }

    /// <summary>
    /// The library splits these members over IUserStore, IUserPasswordStore and IUserRoleStore,
    /// which also have DeleteAsync and RemoveFromRoleAsync.
    /// </summary>
    public interface IUserStore<TUser> : IDisposable where TUser : class, IUser
    {
        Task CreateAsync(TUser user);
        Task UpdateAsync(TUser user);
        Task<TUser> FindByIdAsync(string userId);
        Task<TUser> FindByNameAsync(string userName);
        Task SetPasswordHashAsync(TUser user, string passwordHash);
        Task<string> GetPasswordHashAsync(TUser user);
        Task AddToRoleAsync(TUser user, string roleName);
        Task<IList<string>> GetRolesAsync(TUser user);
        Task<bool> IsInRoleAsync(TUser user, string roleName);
    }

    public interface IRoleStore<TRole, in TKey> : IDisposable where TRole : class, IRole
    {
        IQueryable<TRole> Roles { get; }
        Task CreateAsync(TRole role);
        Task UpdateAsync(TRole role);
        Task DeleteAsync(TRole role);
        Task<TRole> FindByIdAsync(TKey roleId);
        Task<TRole> FindByNameAsync(string roleName);
    }

    public class IdentityResult
    {
        private IdentityResult(bool succeeded, string[] errors)
        {
            Succeeded = succeeded;
            // Failed(null) leaves Errors empty; the library supplies a default error.
            Errors = errors ?? new string[0];
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success { get { return new IdentityResult(true, null); } }

        public static IdentityResult Failed(params string[] errors)
        {
            return new IdentityResult(false, errors);
        }
    }
}
