/*
 * Entity Framework Code First migration settings for ApplicationDbContext: automatic migrations
 * are off, so schema changes need explicit migration classes, and Seed adds no data.
 */
using ProyectoCalidad.WebUI.Models;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Security.Claims;

namespace ProyectoCalidad.WebUI.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<ProyectoCalidad.WebUI.Models.ApplicationDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(ProyectoCalidad.WebUI.Models.ApplicationDbContext context)
        {
           
        }
    }
}
