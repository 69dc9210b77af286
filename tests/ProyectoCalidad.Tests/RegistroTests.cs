using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class RegistroTests
    {
        static string Nuevo() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        static int Id(string sql, params object[] valores) { return (int)Sitio.Escalar(sql + " RETURNING 1 * (SELECT 0) + " + sql.Split('"')[3] + "ID", valores); }

        // Bodies (base64 in the sink's log) of every message the sink printed for this address.
        static string Correos(string para)
        {
            var texto = "";
            foreach (var m in File.ReadAllText("/tmp/proyectocalidad-mail.log").Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).Where(m => m.Contains("b'To: " + para + "'")))
                texto += Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(Regex.Matches(m.Substring(m.IndexOf("b''")), "b'([A-Za-z0-9+/=]+)'").Cast<Match>().Select(x => x.Groups[1].Value))));
            return texto;
        }

        [Fact]
        public void RegistroAceptadoORechazadoCambiaElEstadoYAvisaPorCorreo()
        {
            var c = Sitio.Cliente();
            var usuario = c.Sesion("ADMIN");
            var nombre = "Registro " + Nuevo();
            var correoOrg = "org" + Nuevo() + "@localhost";
            var org = (int)Sitio.Escalar("INSERT INTO dbo.\"Organismoes\" (\"Nombre\", \"Email\", \"Estado\", \"FuncionarioID\") VALUES (@p0, @p1, 'PENDIENTE-VALIDACION', 0) RETURNING \"OrganismoID\"", nombre, correoOrg);
            var correoUsuario = (string)Sitio.Escalar("UPDATE dbo.\"AspNetUsers\" SET \"InstitucionPublicaID\" = @p0 WHERE \"Id\" = @p1 RETURNING \"Email\"", org, usuario);
            const string registro = "INSERT INTO dbo.\"RegistroOrganismoes\" (\"OrganismoID\", \"Nombre\", \"Email\", \"Estado\") VALUES (@p0, @p1, @p2, 'PENDIENTE-VALIDACION') RETURNING \"RegistroOrganismoID\"";
            var aceptar = (int)Sitio.Escalar(registro, org, nombre, correoOrg);
            var rechazar = (int)Sitio.Escalar(registro, org, nombre, correoOrg);
            Assert.Contains(nombre, c.Get("RegistroOrganismo"));
            Assert.Contains("value=\"" + nombre + "\"", c.Get("RegistroOrganismo/EditarRegistroOrganismo?registroOrganismoID=" + aceptar));

            Assert.Contains("emailEnviado", c.Get("RegistroOrganismo/AceptarOrganismo?organismoId=" + aceptar));
            Assert.Equal("ACEPTADA", Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));
            Assert.Contains("registrada correctamente", Correos(correoUsuario));
            Assert.Contains("registrada correctamente", Correos(correoOrg));

            c.Post("RegistroOrganismo/RechazarOrganismo", "RegistroOrganismoID", rechazar.ToString(), "motivo", "Falta el RNC " + nombre);
            Assert.Equal("RECHAZADA|Falta el RNC " + nombre, Sitio.Escalar("SELECT \"Estado\" || '|' || \"Comentarios\" FROM dbo.\"RegistroOrganismoes\" WHERE \"RegistroOrganismoID\" = @p0", rechazar));
            Assert.Equal("RECHAZADA", Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));
            Assert.Contains("rechazada por: Falta el RNC " + nombre, Correos(correoUsuario));
            Assert.Contains("rechazada por: Falta el RNC " + nombre, Correos(correoOrg));
        }
    }
}
