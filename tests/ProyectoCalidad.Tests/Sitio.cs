using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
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
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
        }

        public static string Get(this HttpClient c, string ruta)
        {
            return c.GetAsync(ruta).Result.Content.ReadAsStringAsync().Result;
        }

        public static HttpResponseMessage Post(this HttpClient c, string ruta, params string[] campos)
        {
            var pares = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < campos.Length; i += 2)
                pares.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            return c.PostAsync(ruta, new FormUrlEncodedContent(pares)).Result;
        }

        public static object Escalar(string sql, params object[] valores)
        {
            using (var cn = new NpgsqlConnection(Conexion))
            using (var cmd = new NpgsqlCommand(sql, cn))
            {
                cn.Open();
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, valores[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
