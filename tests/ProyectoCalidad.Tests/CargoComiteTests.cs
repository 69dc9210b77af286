/*
 * Drives the running site over HTTP in an ADMIN session: posting a committee role with id 0 must
 * render it and store exactly one row, while a post with an empty id must store none.
 */
using System;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class CargoComiteTests
    {
        [Fact]
        public void CrearCargoLoMuestraEnLaListaYLoGuarda()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // The first eight hex digits of a fresh Guid make the description unique, so the count
            // of one cannot include rows left by earlier runs.
            var nombre = "Cargo " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Contains("Guardar", c.Get("CargoComite/CrearNuevoCargoComite"));
            var r = c.Post("CargoComite/EditarCargoComite", "CargoComiteID", "0", "Descripcion", nombre);
            Assert.True(r.IsSuccessStatusCode);
            Assert.Contains(nombre, r.Content.ReadAsStringAsync().Result);
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"CargoComites\" WHERE \"Descripcion\" = @p0", nombre));
            // a form whose id is missing is shown again and not saved
            Assert.Contains("Guardar", c.Post("CargoComite/EditarCargoComite", "CargoComiteID", "", "Descripcion", nombre + " sin id").Content.ReadAsStringAsync().Result);
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"CargoComites\" WHERE \"Descripcion\" = @p0", nombre + " sin id"));
        }
    }
}
