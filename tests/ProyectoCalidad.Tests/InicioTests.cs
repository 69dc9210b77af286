/*
 * Checks the home page and the error page through clients signed in as ADMIN. The first test
 * inserts, in one SQL statement, an award type with a random code and an award of version 2099
 * under it. It then expects that award's home page to link the deliberation record, the
 * applications and the scoring for that code and year. The second test expects the error page to
 * show the text passed in ex.
 */
using System;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class InicioTests
    {
        [Fact]
        public void AdminVeElMenuDelJuradoEnInicio()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var siglas = "T" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var premioID = Sitio.Escalar("WITH t AS (INSERT INTO dbo.\"TipoPremios\" (\"Descripcion\", \"Siglas\", \"Estado\") VALUES ('Prueba inicio', @p0, true) RETURNING \"TipoPremioID\") "
                + "INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT 'Prueba inicio', '2099', true, \"TipoPremioID\" FROM t RETURNING \"PremioID\"", siglas);
            var pagina = c.Get("Home/Index?PremioID=" + premioID);
            Assert.Contains("<h2>Premio Nacional a la Calidad</h2>", pagina);
            Assert.Contains("/ActaDeliberacion/ActaDeliberacion?siglas=" + siglas, pagina);
            Assert.Contains(">Postulaciones " + siglas + " 2099</a>", pagina);
            // The page is compared without decoding, so the accented ó is matched in its encoded
            // form &#243;.
            Assert.Contains("?premioID=" + premioID + "\">Puntuaci&#243;n " + siglas + " 2099</a>", pagina);
            Assert.Contains("<a href=\"/?PremioID=" + premioID + "\">Home</a> &gt; Index", pagina);
        }

        [Fact]
        public void ErrorPageMuestraElMensaje()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            Assert.Contains("Mensaje de prueba 42", c.Get("Home/ErrorPage?ex=Mensaje%20de%20prueba%2042"));
        }
    }
}
