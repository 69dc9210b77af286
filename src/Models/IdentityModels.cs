/*
 * Per-request Identity database context over EFDbContext. The null initializer leaves schema
 * creation to the existing database.
 */
using System.Data.Entity;
using ProyectoCalidad.Domain.Concrete;

namespace ProyectoCalidad.WebUI.Models
{
    public class ApplicationDbContext : EFDbContext
    {
        static ApplicationDbContext()
        {
            Database.SetInitializer<ApplicationDbContext>(null);
        }

        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }
}
