/*
 * Exercises the site's organismo registration, institution editing, location lists and
 * award-institution pages end to end. Each test seeds rows directly in PostgreSQL through
 * Sitio.Escalar. It then drives the pages with a cookie-holding client from Sitio.Cliente and
 * checks both the returned HTML and the rows left in the database. Notification mail is checked by
 * reading the local mail sink's log through Correos. Seeded names carry a fresh Nuevo suffix, so
 * Contains-style assertions only match rows made by the current run, even on a database that keeps
 * earlier data.
 */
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
        /// <summary>
        /// Takes the first 8 hex digits of a GUID in "N" format (32 digits, no hyphens), e.g.
        /// "3f2a9c01", used as a suffix so names, emails and RNCs differ on every run.
        /// </summary>
        static string Nuevo() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        // Bodies (base64 in the sink's log) of every message the sink printed for this address.
        static string Correos(string para)
        {
            var texto = "";
            // Splits the log into one chunk per message and keeps those whose To header line names
            // the address exactly. A missing log file makes ReadAllText throw, and no matching
            // message leaves the result empty.
            foreach (var m in File.ReadAllText("/tmp/proyectocalidad-mail.log").Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).Where(m => m.Contains("b'To: " + para + "'")))
                texto += Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(Regex.Matches(m.Substring(m.IndexOf("b''")), "b'([A-Za-z0-9+/=]+)'").Cast<Match>().Select(x => x.Groups[1].Value))));
            return texto;
        }

        /// <summary>
        /// Seeds one pending organismo and two pending registrations for it, accepts one and
        /// rejects the other. It then checks the states, the mails to both the linked user and the
        /// organismo, and the edit form's validation.
        /// </summary>
        [Fact]
        public void RegistroAceptadoORechazadoCambiaElEstadoYAvisaPorCorreo()
        {
            var c = Sitio.Cliente();
            var usuario = c.Sesion("ADMIN");
            var nombre = "Registro " + Nuevo();
            var correoOrg = "org" + Nuevo() + "@localhost";
            // @p0 fills both Nombre and RNC, which is why the edit page below expects the RNC
            // field to show the name; FuncionarioID 7 is checked again after acceptance to show it
            // is kept.
            var org = (int)Sitio.Escalar("INSERT INTO dbo.\"Organismoes\" (\"Nombre\", \"RNC\", \"Email\", \"Estado\", \"FuncionarioID\") VALUES (@p0, @p0, @p1, 'PENDIENTE-VALIDACION', 7) RETURNING \"OrganismoID\"", nombre, correoOrg);
            // Linking the signed-in admin to the organismo makes that user a mail recipient;
            // RETURNING gives its address for Correos.
            var correoUsuario = (string)Sitio.Escalar("UPDATE dbo.\"AspNetUsers\" SET \"InstitucionPublicaID\" = @p0 WHERE \"Id\" = @p1 RETURNING \"Email\"", org, usuario);
            const string registro = "INSERT INTO dbo.\"RegistroOrganismoes\" (\"OrganismoID\", \"Nombre\", \"Email\", \"Estado\") VALUES (@p0, @p1, @p2, 'PENDIENTE-VALIDACION') RETURNING \"RegistroOrganismoID\"";
            // Two registrations of the same organismo, so accepting and rejecting can each act on
            // a row of its own.
            var aceptar = (int)Sitio.Escalar(registro, org, nombre, correoOrg);
            var rechazar = (int)Sitio.Escalar(registro, org, nombre, correoOrg);
            Assert.Contains(nombre, c.Get("RegistroOrganismo"));
            var edicion = c.Get("RegistroOrganismo/EditarRegistroOrganismo?registroOrganismoID=" + aceptar);
            Assert.Contains("value=\"" + nombre + "\"", edicion);
            Assert.Contains("name=\"RNC\" type=\"text\" value=\"" + nombre + "\"", edicion);

            // A plain GET of the accept action must leave the registration pending; only the
            // token-carrying POST below changes it.
            c.Get("RegistroOrganismo/AceptarOrganismo?organismoId=" + aceptar);
            Assert.Equal("PENDIENTE-VALIDACION", Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"RegistroOrganismoes\" WHERE \"RegistroOrganismoID\" = @p0", aceptar));
            // Enviar takes the anti-forgery token from the RegistroOrganismo listing before
            // posting the id, and the reply body must contain emailEnviado.
            Assert.Contains("emailEnviado", c.Enviar("RegistroOrganismo", "RegistroOrganismo/AceptarOrganismo", "organismoId", aceptar.ToString()).Content.ReadAsStringAsync().Result);
            // Acceptance moves the organismo to ACEPTADA while RNC and FuncionarioID keep their
            // seeded values, e.g. "ACEPTADA|Registro 3f2a9c01|7".
            Assert.Equal("ACEPTADA|" + nombre + "|7", Sitio.Escalar("SELECT \"Estado\" || '|' || \"RNC\" || '|' || \"FuncionarioID\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));
            Assert.Contains("registrada correctamente", Correos(correoUsuario));
            Assert.Contains("registrada correctamente", Correos(correoOrg));

            // Rejection is posted without a token; the motivo becomes the registration's
            // Comentarios and appears in both mails after "rechazada por: ".
            c.Post("RegistroOrganismo/RechazarOrganismo", "RegistroOrganismoID", rechazar.ToString(), "motivo", "Falta el RNC " + nombre);
            Assert.Equal("RECHAZADA|Falta el RNC " + nombre, Sitio.Escalar("SELECT \"Estado\" || '|' || \"Comentarios\" FROM dbo.\"RegistroOrganismoes\" WHERE \"RegistroOrganismoID\" = @p0", rechazar));
            // Rejecting the registration also marks its organismo RECHAZADA.
            Assert.Equal("RECHAZADA", Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));
            Assert.Contains("rechazada por: Falta el RNC " + nombre, Correos(correoUsuario));
            Assert.Contains("rechazada por: Falta el RNC " + nombre, Correos(correoOrg));

            // This post leaves out RNC and Email and adds ClasificacionSecotrSaludID, and the
            // reply must redisplay the form with the submitted name. The next post, with Nombre,
            // RNC and Email, must succeed.
            var r = c.Post("RegistroOrganismo/EditarRegistroOrganismo", "OrganismoID", org.ToString(), "Nombre", "Malo " + nombre, "ClasificacionSecotrSaludID", "Hospital");
            Assert.Contains("value=\"Malo " + nombre + "\"", r.Content.ReadAsStringAsync().Result);
            r = c.Post("RegistroOrganismo/EditarRegistroOrganismo", "OrganismoID", org.ToString(), "Nombre", "Editado " + nombre, "RNC", nombre, "Email", correoOrg);
            Assert.True(r.IsSuccessStatusCode);
            // The saved edit changes Nombre but not Estado, so a rejected organismo stays
            // RECHAZADA after editing.
            Assert.Equal("Editado " + nombre + "|RECHAZADA", Sitio.Escalar("SELECT \"Nombre\" || '|' || \"Estado\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));
        }

        /// <summary>
        /// Edits an organismo through its province, municipio and funcionario fields and checks
        /// that an invalid post saves nothing. It also checks that giving a second organismo an RNC
        /// already in use ends on the registration page without changing that organismo.
        /// </summary>
        [Fact]
        public void InstitucionSeEditaConSusListasYUnRncRepetidoLlevaAlRegistroDeUsuario()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var n = Nuevo();
            var provincia = (int)Sitio.Escalar("INSERT INTO dbo.\"Provincias\" (\"Nombre\", \"Provincia\") VALUES (@p0, @p0) RETURNING \"ProvinciaID\"", "Provincia " + n);
            var municipio = (int)Sitio.Escalar("INSERT INTO dbo.\"Municipios\" (\"MunicipioNombre\", \"ProvinciaID\") VALUES (@p0, @p1) RETURNING \"MunicipioId\"", "Municipio " + n, provincia);
            // Both rows start with FuncionarioID 0; the join checked below shows the edit links
            // the organismo to a Funcionarios row holding the posted name.
            const string organismo = "INSERT INTO dbo.\"Organismoes\" (\"Nombre\", \"RNC\", \"FuncionarioID\") VALUES (@p0, @p1, 0) RETURNING \"OrganismoID\"";
            var org = (int)Sitio.Escalar(organismo, "Organismo " + n, "RNC" + n);
            var otro = (int)Sitio.Escalar(organismo, "Otro " + n, "OTRO" + n);
            // The edit page must offer the freshly seeded province and municipio in its lists.
            var pagina = c.Get("Organismo/EditarOrganismo?OrganismoId=" + org);
            Assert.Contains("Provincia " + n, pagina);
            Assert.Contains("Municipio " + n, pagina);

            var r = c.Post("Organismo/EditarOrganismo", "OrganismoID", org.ToString(), "Nombre", "Editado " + n, "RNC", "RNC" + n, "ProvinciaID", provincia.ToString(), "MunicipioID", municipio.ToString(),
                "FuncionarioNombre", "Ana " + n, "FuncionarioApellido", "Paz", "FuncionarioCargo", "Directora");
            Assert.Contains("Editado " + n, r.Content.ReadAsStringAsync().Result);
            // Concatenates the saved MunicipioId with the linked funcionario's Nombre, so one
            // value checks both the list choice and the funcionario fields.
            Assert.Equal(municipio + "|Ana " + n, Sitio.Escalar("SELECT o.\"MunicipioId\" || '|' || f.\"Nombre\" FROM dbo.\"Organismoes\" o JOIN dbo.\"Funcionarios\" f USING (\"FuncionarioID\") WHERE o.\"OrganismoID\" = @p0", org));
            // This post has no ProvinciaID and a ClasificacionSecotrSaludID: the form comes back
            // holding "Hospital", and the name stays at the value saved before.
            r = c.Post("Organismo/EditarOrganismo", "OrganismoID", org.ToString(), "Nombre", "Sin guardar " + n, "RNC", "RNC" + n, "ClasificacionSecotrSaludID", "Hospital");
            Assert.Contains("value=\"Hospital\"", r.Content.ReadAsStringAsync().Result);
            Assert.Equal("Editado " + n, Sitio.Escalar("SELECT \"Nombre\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", org));

            // Gives otro the RNC of org. HttpClientHandler follows redirects by default, so
            // RequestMessage.RequestUri is the final address, expected to be Account/Register, and
            // otro keeps its own RNC.
            r = c.Post("Organismo/EditarOrganismo", "OrganismoID", otro.ToString(), "Nombre", "Otro " + n, "RNC", "RNC" + n);
            Assert.Contains("Account/Register", r.RequestMessage.RequestUri.ToString());
            Assert.Equal("OTRO" + n, Sitio.Escalar("SELECT \"RNC\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", otro));
        }

        [Fact]
        public void ListasDeMunicipiosYDistritosSiguenLaProvinciaYLaRegional()
        {
            // No sign-in is made: both controllers' list actions are called by an anonymous
            // client.
            var n = Nuevo();
            var provincia = (int)Sitio.Escalar("INSERT INTO dbo.\"Provincias\" (\"Nombre\") VALUES (@p0) RETURNING \"ProvinciaID\"", "Provincia " + n);
            // One municipio in the new province and one with no province; only the first may come
            // back.
            Sitio.Escalar("INSERT INTO dbo.\"Municipios\" (\"MunicipioNombre\", \"ProvinciaID\") VALUES (@p0, @p1), (@p2, NULL)", "Dentro " + n, provincia, "Fuera " + n);
            var regional = (int)Sitio.Escalar("INSERT INTO dbo.\"DireccionRegionals\" (\"Codigo\", \"Nombre\") VALUES (@p0, @p0) RETURNING \"DireccionRegionalID\"", "R" + n);
            // The regional's Codigo and Nombre are both "R"+n. A distrito is listed when its
            // CodigoPadre equals that Codigo, so "Distrito" must appear and the one under 'otra'
            // must not.
            Sitio.Escalar("INSERT INTO dbo.\"DistritoEducativoes\" (\"CodigoPadre\", \"Nombre\") VALUES (@p0, @p1), ('otra', @p2)", "R" + n, "Distrito " + n, "Ajeno " + n);
            var anonimo = Sitio.Cliente();
            foreach (var controlador in new[] { "Organismo", "RegistroOrganismo" })
            {
                var municipios = anonimo.Get(controlador + "/GetMunicipioList?provinciaId=" + provincia);
                Assert.Contains("Dentro " + n, municipios);
                Assert.DoesNotContain("Fuera " + n, municipios);
                // The distritos action takes the regional's id, not its Codigo, and returns a
                // ready-made select element.
                var distritos = anonimo.Get(controlador + "/GetDistritosEducativosList?DireccionRegionalID=" + regional);
                Assert.Contains("<select id=\"DistritoEducativoID\"", distritos);
                Assert.Contains("Distrito " + n, distritos);
                Assert.DoesNotContain("Ajeno " + n, distritos);
            }
        }

        /// <summary>
        /// A postulante creates an award institution. A post without PremioID stores nothing, a
        /// zero-byte upload still returns the form, and a full post stores a logo and a document
        /// under per-name folders. A second postulante then cannot rename the record.
        /// </summary>
        [Fact]
        public void InstitucionPremioGuardaImagenYDocumentoEnLasCarpetasDelSitio()
        {
            var c = Sitio.Cliente();
            var usuario = c.Sesion("POSTULANTE");
            var nombre = "Institucion " + Nuevo();
            // An active premio (Estado true) of type 1, which the profile and creation pages must
            // list.
            var premio = (int)Sitio.Escalar("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Estado\", \"TipoPremioID\") VALUES (@p0, true, 1) RETURNING \"PremioID\"", "Premio " + nombre);
            Assert.Contains("Premio " + nombre, c.Get("InstitucionPremio/Perfil?id=" + usuario));
            // The action name holds an accented letter, sent percent-encoded as UTF-8.
            Assert.Contains("Premio " + nombre, c.Get("InstitucionPremio/CrearNuevaInstituci%C3%B3nPremio"));
            c.PostAsync("InstitucionPremio/EditarInstitucionPremio", new MultipartFormDataContent { { new StringContent("0"), "InstitucionPremioID" }, { new StringContent(nombre), "Nombre" }, { new StringContent(""), "PremioID" } }).Wait();
            // ExecuteScalar gives null only when no row matches; a row whose PremioID is SQL null
            // would return DBNull and fail this check.
            Assert.Null(Sitio.Escalar("SELECT \"PremioID\" FROM dbo.\"InstitucionPremios\" WHERE \"Nombre\" = @p0", nombre));
            // The upload part has no bytes; the reply must still be a page that lists the premio.
            var vacio = new MultipartFormDataContent { { new StringContent("0"), "InstitucionPremioID" }, { new StringContent(nombre), "Nombre" }, { new StringContent(premio.ToString()), "PremioID" }, { new ByteArrayContent(new byte[0]), "uploads", "vacio.pdf" } };
            Assert.Contains("Premio " + nombre, c.PostAsync("InstitucionPremio/EditarInstitucionPremio", vacio).Result.Content.ReadAsStringAsync().Result);
            // Plain ASCII bytes named logo.png, compared byte for byte after download, so no real
            // image format is needed.
            var imagen = Encoding.ASCII.GetBytes("PNG " + nombre);
            var form = new MultipartFormDataContent { { new StringContent("0"), "InstitucionPremioID" }, { new StringContent(nombre), "Nombre" }, { new StringContent(premio.ToString()), "PremioID" },
                { new ByteArrayContent(imagen), "uploads", "logo.png" }, { new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4")), "uploads", "carta.pdf" } };
            var perfil = c.PostAsync("InstitucionPremio/EditarInstitucionPremio", form).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("<h2>" + nombre + "</h2>", perfil);
            var ruta = (string)Sitio.Escalar("SELECT \"Imagen\" FROM dbo.\"InstitucionPremios\" WHERE \"Nombre\" = @p0", nombre);
            // The stored image path is rooted at /Usuarios/Imagenes/<name>/, and the profile's img
            // src uses it unchanged.
            Assert.StartsWith("/Usuarios/Imagenes/" + nombre + "/", ruta);
            Assert.Contains("src=\"" + ruta + "\"", perfil);
            // The leading slash is dropped so the path resolves against the client's BaseAddress;
            // the served bytes must equal the uploaded ones.
            Assert.Equal(imagen, c.GetByteArrayAsync(ruta.Substring(1)).Result);
            Assert.Contains("Documentos/" + nombre + "/", (string)Sitio.Escalar("SELECT \"Documento\" FROM dbo.\"InstitucionPremios\" WHERE \"Nombre\" = @p0", nombre));

            var otro = Sitio.Cliente();
            otro.Sesion("POSTULANTE");
            var id = (int)Sitio.Escalar("SELECT \"InstitucionPremioID\" FROM dbo.\"InstitucionPremios\" WHERE \"Nombre\" = @p0", nombre);
            // A different postulante posts the existing id with a new name; the row must keep both
            // its name and the first user's UserID.
            otro.PostAsync("InstitucionPremio/EditarInstitucionPremio", new MultipartFormDataContent { { new StringContent(id.ToString()), "InstitucionPremioID" }, { new StringContent("Otra " + nombre), "Nombre" }, { new StringContent(premio.ToString()), "PremioID" } }).Wait();
            Assert.Equal(nombre + "|" + usuario, Sitio.Escalar("SELECT \"Nombre\" || '|' || \"UserID\" FROM dbo.\"InstitucionPremios\" WHERE \"InstitucionPremioID\" = @p0", id));
        }
    }
}
