/*
 * Helpers shared by the tests. Cliente makes a client with its own cookie jar aimed at the local
 * site; Get, Post and Enviar send pages and forms synchronously. Sesion creates a signed-in user
 * of any role, and Escalar runs one parameterized statement against the site's database. Sesion
 * combines them in order: register through the site, grant the role in SQL, then log in so the
 * cookie jar holds the session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Npgsql;

namespace ProyectoCalidad.Tests
{
    // Drives the site started by scripts/start-site.sh over HTTP and reads its PostgreSQL database.
    public static class Sitio
    {
        public const string Url = "http://127.0.0.1:8080/";
        const string Conexion = "Host=127.0.0.1;Port=5432;Database=proyectocalidad;Username=proyectocalidad;Password=proyectocalidad;Search Path=dbo,public";

        public static HttpClient Cliente()
        {
            // A fresh CookieContainer per client keeps sessions apart, so clients of different
            // roles can be used side by side; the default handler follows redirects.
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
        }

        public static string Get(this HttpClient c, string ruta)
        {
            // Blocks on the request and returns the body whatever the status code.
            return c.GetAsync(ruta).Result.Content.ReadAsStringAsync().Result;
        }

        public static HttpResponseMessage Post(this HttpClient c, string ruta, params string[] campos)
        {
            var pares = new List<KeyValuePair<string, string>>();
            // campos alternate name, value, name, value; an odd count throws on the last index.
            for (int i = 0; i < campos.Length; i += 2)
                pares.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            return c.PostAsync(ruta, new FormUrlEncodedContent(pares)).Result;
        }

        // The README's statement that turns a registered user into one of the given role.
        public const string DarRol = "WITH u AS (UPDATE dbo.\"AspNetUsers\" SET \"Role\" = @p1, \"IsActive\" = true, \"Aspirante\" = false WHERE \"UserName\" = @p0 RETURNING \"Id\") "
            + "INSERT INTO dbo.\"AspNetUserRoles\" (\"UserId\", \"RoleId\") SELECT u.\"Id\", r.\"Id\" FROM u, dbo.\"AspNetRoles\" r WHERE r.\"Name\" = @p1";

        // GETs the page holding the form, then POSTs the fields with its anti-forgery token.
        public static HttpResponseMessage Enviar(this HttpClient c, string pagina, string accion, params string[] campos)
        {
            // The regex expects the hidden input's attributes in this order; with no match, the
            // token posted is empty.
            var token = Regex.Match(c.Get(pagina), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var todos = new List<string>(campos) { "__RequestVerificationToken", token };
            return c.Post(accion, todos.ToArray());
        }

        public static HttpResponseMessage IniciarSesion(this HttpClient c, string usuario, string clave)
        {
            return c.Enviar("Account/Login", "Account/Login", "UserName", usuario, "Password", clave);
        }

        // Registers a new user through the site, gives it the role and signs it in; returns its user id.
        public static string Sesion(this HttpClient c, string rol)
        {
            var usuario = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            c.Enviar("Account/Register", "Account/Register", "UserName", usuario, "Email", usuario + "@localhost", "Nombre", "Nombre " + usuario, "Apellido", "Apellido", "Password", "Clave-123");
            // The role is set in SQL between registering and logging in, so the session started by
            // the login already carries it.
            Escalar(DarRol, usuario, rol);
            c.IniciarSesion(usuario, "Clave-123");
            return (string)Escalar("SELECT \"Id\" FROM dbo.\"AspNetUsers\" WHERE \"UserName\" = @p0", usuario);
        }

        public static object Escalar(string sql, params object[] valores)
        {
            // Each call opens and disposes its own connection.
            using (var cn = new NpgsqlConnection(Conexion))
            using (var cmd = new NpgsqlCommand(sql, cn))
            {
                cn.Open();
                // Values bind in order to @p0, @p1 and so on; ExecuteScalar returns the first
                // column of the first row, null when no row comes back and DBNull for a SQL null.
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, valores[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
