// Stand-in for Microsoft.AspNet.Identity.EntityFramework: identity entities and the context mapping the AspNet* tables.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Microsoft.AspNet.Identity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// The library's IdentityUser also has SecurityStamp, EmailConfirmed, phone, lockout, Claims
    /// and Logins members.
    /// </summary>
    public class IdentityUser : IUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new List<IdentityUserRole>();
        }

        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; private set; }
    }

    public class IdentityRole : IRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
            Users = new List<IdentityUserRole>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<IdentityUserRole> Users { get; private set; }
    }

    public class IdentityUserRole
    {
        public virtual string UserId { get; set; }
        public virtual string RoleId { get; set; }
    }

    internal interface IContextoRoles
    {
        string BuscarRolId(string nombre);
        IList<string> NombresDeRoles(string userId);
    }

    public class IdentityDbContext<TUser, TRole> : DbContext, IContextoRoles
        where TUser : IdentityUser where TRole : IdentityRole
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<TRole> Roles { get; set; }

        /// <summary>
        /// Unlike the library, this mapping puts no unique index or length limit on UserName or
        /// role Name and maps no claim or login tables.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var user = modelBuilder.Entity<TUser>().ToTable("AspNetUsers", "dbo");
            user.HasMany(u => u.Roles).WithRequired().HasForeignKey(ur => ur.UserId);
            var role = modelBuilder.Entity<TRole>().ToTable("AspNetRoles", "dbo");
            role.HasMany(r => r.Users).WithRequired().HasForeignKey(ur => ur.RoleId);
            modelBuilder.Entity<IdentityUserRole>().HasKey(r => new { r.UserId, r.RoleId }).ToTable("AspNetUserRoles", "dbo");
        }

        string IContextoRoles.BuscarRolId(string nombre)
        {
            var nombreMayus = nombre.ToUpper();
            return Roles.Where(r => r.Name.ToUpper() == nombreMayus).Select(r => r.Id).FirstOrDefault();
        }

        IList<string> IContextoRoles.NombresDeRoles(string userId)
        {
            return (from ur in Set<IdentityUserRole>()
                    join r in Roles on ur.RoleId equals r.Id
                    where ur.UserId == userId
                    select r.Name).ToList();
        }
    }
}
