/*
 * Drives the site over HTTP with Sitio clients to check sign-in. A newly registered user made
 * ADMIN is refused with a wrong password and admitted with the right one. A protected page sends a
 * visitor with no session to the login page, and an external evaluator's home forwards to the
 * applications list.
 */
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class CuentaTests
    {
        [Fact]
        public void IniciarSesionConClaveCorrectaEIncorrecta()
        {
            var c = Sitio.Cliente();
            // A random ten-character suffix keeps the user name, and so the mail address, unique
            // across runs.
            var usuario = "u" + System.Guid.NewGuid().ToString("N").Substring(0, 10);
            c.Enviar("Account/Register", "Account/Register", "UserName", usuario, "Email", usuario + "@localhost", "Password", "Clave-123");
            Sitio.Escalar(Sitio.DarRol, usuario, "ADMIN");
            Assert.Contains("incorrectos", c.IniciarSesion(usuario, "otra").Content.ReadAsStringAsync().Result);
            var r = c.IniciarSesion(usuario, "Clave-123");
            Assert.EndsWith("/", r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("LogOff", c.Get("Home/Index"));
        }

        [Fact]
        public void PaginaConAuthorizeLlevaAlLoginSinSesion()
        {
            var r = Sitio.Cliente().GetAsync("Evaluador/Aspirantes").Result;
            Assert.Equal("/Account/Login", r.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void EvaluadorExternoVaALasPostulaciones()
        {
            var c = Sitio.Cliente();
            c.Sesion("EVALUADOR-EXTERNO");
            var r = c.GetAsync("Home/Index").Result;
            Assert.StartsWith("/InstitucionPostulante/Index", r.RequestMessage.RequestUri.AbsolutePath);
        }
    }
}
