/*
 * Drives the jury pages of the running site over HTTP and checks both the returned HTML and the
 * database rows. The static helpers insert rows straight into the database through Sitio.Escalar:
 * editions, a guide, applications in deliberation, jurors and score sheets. The tests then act as
 * a given role and assert on page text, which is HTML-decoded first, and on query results. Every
 * helper that builds an application or a juror reads D first. That builds the shared editions and
 * guide on first use, so the helpers need no call order of their own. Formulario replays a page's
 * hidden fields, so posts that need the anti-forgery token go through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ProyectoCalidad.Tests
{
    /// <summary>
    /// Names get a random suffix from Nuevo, so a Contains or DoesNotContain check on a shared
    /// listing page matches only the rows made by that test.
    /// </summary>
    public class JuradoTests
    {
        // A PIMP edition with a guide of three criteria (one sub-criterion each), and an edition of an award type of its own
        // (so that DelegarPresidencia touches no other test's jury).
        class Datos
        {
            /// <summary>
            /// Pimp and Propio hold PremioID values, and PremioGuia holds the PremioGuias row that
            /// links Pimp to the guide.
            /// </summary>
            public int Pimp, PremioGuia, Propio;
            /// <summary>
            /// Holds "J" plus six hex digits, a fresh award-type code used for Propio and passed as
            /// siglas when delegating the presidency.
            /// </summary>
            public string Siglas = "J" + Nuevo().Substring(0, 6);
            /// <summary>
            /// These are parallel arrays: Sub[i] is the only sub-criterion of Criterios[i], with
            /// code (i+1)+".1", for example "2.1" for i = 1.
            /// </summary>
            public int[] Criterios = new int[3], Sub = new int[3];
        }

        /// <summary>
        /// Lazy's default mode builds the value once even when several tests read D at the same
        /// time, so all tests share one set of editions and one guide.
        /// </summary>
        static readonly Lazy<Datos> Compartidos = new Lazy<Datos>(() =>
        {
            var d = new Datos();
            // The PIMP edition takes the TipoPremioID of an award type with siglas PIMP, which
            // must already exist in the database.
            d.Pimp = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '2024', true, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PIMP' RETURNING \"PremioID\"", "PIMP " + Nuevo());
            var guia = Id("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, true) RETURNING \"GuiaID\"", "Guía " + Nuevo());
            for (int i = 0; i < 3; i++)
            {
                // Criteria are coded "1", "2" and "3", and their descriptions end in the same
                // number, which the tests later look for on pages.
                d.Criterios[i] = Id("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") VALUES (@p0, @p1, true, @p2) RETURNING \"CriterioID\"", (i + 1).ToString(), "Criterio de prueba " + (i + 1), guia);
                d.Sub[i] = Id("INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"CriterioID\") VALUES (@p0, 'Subcriterio', true, @p1) RETURNING \"SubCriterioID\"", (i + 1) + ".1", d.Criterios[i]);
            }
            d.PremioGuia = Id("INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Estado\") VALUES (@p0, @p1, true) RETURNING \"PremioGuiaID\"", d.Pimp, guia);
            var tipo = Id("INSERT INTO dbo.\"TipoPremios\" (\"Descripcion\", \"Siglas\", \"Estado\") VALUES ('Jurado de prueba', @p0, true) RETURNING \"TipoPremioID\"", d.Siglas);
            d.Propio = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") VALUES ('Propio', '2024', true, @p0) RETURNING \"PremioID\"", tipo);
            return d;
        });

        /// <summary>
        /// Reading D is what triggers the one-time build of the shared data.
        /// </summary>
        static Datos D { get { return Compartidos.Value; } }

        /// <summary>
        /// Returns the first 8 hex digits of a new GUID, used as a unique suffix.
        /// </summary>
        static string Nuevo() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Converts the single value a query returns, whether a RETURNING id or a count, to int.
        /// </summary>
        static int Id(string sql, params object[] valores) { return Convert.ToInt32(Sitio.Escalar(sql, valores)); }

        /// <summary>
        /// Decoding lets assertions use accented text such as "Puntuación" in plain form.
        /// </summary>
        static string Texto(HttpResponseMessage r) { return WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result); }

        static string Ver(HttpClient c, string ruta) { return WebUtility.HtmlDecode(c.Get(ruta)); }

        // A PIMP application in deliberation, its guide (one example per sub-criterion) and one evaluator's
        // post-visit score of `puntos` on each sub-criterion, so its sp_CalcularPuntuacion total is 3 x puntos.
        static int Memoria(string nombre, int puntos)
        {
            // The application belongs to the PIMP edition and its guide, has InstitucionID 0 and
            // starts in the 'DELIBERACIÓN' state.
            var ip = Id("INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") VALUES (@p0, 'DELIBERACIÓN', 0, @p1, @p2) RETURNING \"InstitucionPostulanteID\"", nombre, D.Pimp, D.PremioGuia);
            // Adds one guide row per sub-criterion by joining to its criterion. Sub-criterion
            // "1.1" gets example code "1.1.1" and the text "Ejemplo 1.1", the text the tests look
            // for.
            Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantes\" (\"InstitucionPostulanteID\", \"PremioID\", \"GuiaID\", \"CriterioID\", \"CriterioCodigo\", \"SubCriterioID\", \"SubCriterioCodigo\", \"EjemploID\", \"EmeploCodigo\", \"Ejemplo\") "
                + "SELECT @p0, @p1, c.\"GuiaID\", c.\"CriterioID\", c.\"Codigo\", s.\"SubCriterioID\", s.\"Codigo\", 0, s.\"Codigo\" || '.1', 'Ejemplo ' || s.\"Codigo\" FROM dbo.\"SubCriterios\" s JOIN dbo.\"Criterios\" c ON c.\"CriterioID\" = s.\"CriterioID\" WHERE s.\"SubCriterioID\" = ANY(@p2)", ip, D.Pimp, D.Sub);
            // unnest turns the sub-criterion array into one score row each, with all eight
            // pre-visit and post-visit columns set to puntos. For example, puntos 30 gives three
            // rows of 30.
            Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"NombreEvaluador\", \"EquipoEvaluadorID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", "
                + "\"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"FechaHora\", \"Estado\") SELECT @p0, s, 1, 'Evaluador', 0, @p1, @p1, @p1, @p1, @p1, @p1, @p1, @p1, now(), true FROM unnest(@p2) s", ip, puntos, D.Sub);
            return ip;
        }

        static int Jurado(string usuario, int premio, bool? presidente = false)
        {
            // A null presidente boxes to null, so ?? stores DBNull and leaves Presidente NULL
            // rather than false.
            return Id("INSERT INTO dbo.\"Juradoes\" (\"PremioID\", \"Estado\", \"Presidente\", \"UsuarioId\") VALUES (@p0, true, @p1, @p2) RETURNING \"JuradoID\"", premio, (object)presidente ?? DBNull.Value, usuario);
        }

        // Assigns the application to the juror with an empty score sheet holding a comment slot per criterion.
        static void Asignar(int jurado, int ip)
        {
            // The JuradoInstitucions row links the juror to the application; its id then keys the
            // score sheet.
            var ji = Id("INSERT INTO dbo.\"JuradoInstitucions\" (\"JuradoID\", \"InstitucionPostulanteID\", \"PremioID\", \"Estado\", \"FechaModificacion\") VALUES (@p0, @p1, @p2, true, now()) RETURNING \"JuradoInstitucionID\"", jurado, ip, D.Pimp);
            // Builds one comment slot per criterion. For criteria 11, 12 and 13, application 50
            // and juror 7 it gives
            // [{"CriterioID":11,"InstitucionPostulanteID":50,"JuradoID":7},...].
            var json = "[" + string.Join(",", Array.ConvertAll(D.Criterios, c => "{\"CriterioID\":" + c + ",\"InstitucionPostulanteID\":" + ip + ",\"JuradoID\":" + jurado + "}")) + "]";
            // The sheet row has CriterioID 0 and all eight criterion scores at 0.
            Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantePuntuacionPimps\" (\"InstitucionPostulanteID\", \"JuradoInstitucionID\", \"CriterioID\", \"Estado\", \"PuntuacionCriterioUno\", \"PuntuacionCriterioDos\", \"PuntuacionCriterioTres\", \"PuntuacionCriterioCuatro\", "
                + "\"PuntuacionCriterioCinco\", \"PuntuacionCriterioSeis\", \"PuntuacionCriterioSiete\", \"PuntuacionCriterioOcho\", \"UltimaActualizacion\", \"ComentarioJurado\") VALUES (@p0, @p1, 0, true, 0, 0, 0, 0, 0, 0, 0, 0, now(), @p2)", ip, ji, json);
        }

        // Posts the page's form back with its hidden fields (anti-forgery token included) and the given fields.
        static HttpResponseMessage Formulario(HttpClient c, string pagina, string accion, byte[] pdf, params string[] campos)
        {
            var datos = new MultipartFormDataContent();
            // The pattern only matches inputs written with name, type and value in that order.
            // Values are decoded because they are read from markup.
            foreach (Match m in Regex.Matches(c.Get(pagina), "name=\"([^\"]+)\" type=\"hidden\" value=\"([^\"]*)\""))
                datos.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
            // campos holds name and value pairs, so an odd count reads past the end of the array
            // and throws.
            for (int i = 0; i < campos.Length; i += 2)
                datos.Add(new StringContent(campos[i + 1]), campos[i]);
            // The file part is named "acta" with file name "acta.pdf"; ActaDeDeliberacion finds
            // the stored record by that name.
            if (pdf != null)
                datos.Add(new ByteArrayContent(pdf), "acta", "acta.pdf");
            return c.PostAsync(accion, datos).Result;
        }

        static HttpClient SinRedirecciones()
        {
            // With automatic redirects off, a test can read the 302 status and its Location
            // header. Its own cookie container keeps the session that Sesion sets up.
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Sitio.Url) };
        }

        [Fact]
        public void MiembrosDelJurado()
        {
            // Each call makes a fresh JURADO user; the value Sesion returns is used as that user's
            // UsuarioId.
            var u1 = Sitio.Cliente().Sesion("JURADO");
            var u2 = Sitio.Cliente().Sesion("JURADO");
            // This application is in Propio, so jury changes for it stay inside this test's own
            // award type.
            var ip = Id("INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") VALUES (@p0, 'DELIBERACIÓN', 0, @p1, @p2) RETURNING \"InstitucionPostulanteID\"", "Memoria " + Nuevo(), D.Propio, D.PremioGuia);
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // Creating the first juror as president is expected to redirect to the /Jurado list.
            var r = c.Enviar("Jurado/CrearJurado", "Jurado/EditarJurado", "JuradoID", "0", "UsuarioId", u1, "PremioID", D.Propio.ToString(), "Estado", "true", "Presidente", "true");
            Assert.Equal("/Jurado", r.RequestMessage.RequestUri.AbsolutePath);
            // With an empty PremioID the form comes back ("Nuevo jurado") and no row is stored for
            // u2.
            r = c.Enviar("Jurado/CrearJurado", "Jurado/EditarJurado", "JuradoID", "0", "UsuarioId", u2, "PremioID", "", "Estado", "true");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Contains("Nuevo jurado", Texto(r));
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"Juradoes\" WHERE \"UsuarioId\" = @p0", u2));
            var j1 = Id("SELECT \"JuradoID\" FROM dbo.\"Juradoes\" WHERE \"UsuarioId\" = @p0 AND \"PremioID\" = @p1 AND \"Presidente\"", u1, D.Propio);
            // Assigning u2 to the application is expected to create an active juror row for u2 in
            // Propio, which the next query reads.
            c.Get("Jurado/AsignarJurado?userID=" + u2 + "&InstitucionPostulanteID=" + ip);
            var j2 = Id("SELECT \"JuradoID\" FROM dbo.\"Juradoes\" WHERE \"UsuarioId\" = @p0 AND \"PremioID\" = @p1 AND \"Estado\"", u2, D.Propio);
            Assert.Contains("value=\"" + u1 + "\"", Ver(c, "Jurado/EditarJurado?juradoID=" + j1));

            var ajeno = Sitio.Cliente();
            ajeno.Sesion("EVALUADOR-EXTERNO");
            // A user with the EVALUADOR-EXTERNO role tries to make u2 president; the count below
            // checks that nothing changed.
            ajeno.Enviar("Jurado/CrearJurado", "Jurado/DelegarPresidencia", "id", j2.ToString(), "siglas", D.Siglas);
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"Juradoes\" WHERE \"JuradoID\" = @p0 AND \"Presidente\"", j2));
            // With a local url the admin is sent back to that page, which then lists u2 by name.
            r = c.Enviar("Jurado/CrearJurado", "Jurado/DelegarPresidencia", "id", j2.ToString(), "siglas", D.Siglas, "url", "/Jurado/SinAsignacion?premioID=" + D.Propio);
            Assert.Equal("/Jurado/SinAsignacion", r.RequestMessage.RequestUri.AbsolutePath);
            var n2 = (string)Sitio.Escalar("SELECT \"Nombre\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", u2);
            Assert.Contains(n2, Texto(r));
            // Rows are ordered by JuradoID, so the first pair is j1, who has lost both the
            // presidency and the IsJurado flag. The second pair is j2, who has gained both.
            Assert.Equal("false,false|true,true", Sitio.Escalar("SELECT string_agg(j.\"Presidente\" || ',' || u.\"IsJurado\", '|' ORDER BY j.\"JuradoID\") FROM dbo.\"Juradoes\" j JOIN dbo.\"AspNetUsers\" u ON u.\"Id\" = j.\"UsuarioId\" WHERE j.\"PremioID\" = @p0", D.Propio));
            // Delegating again to the sitting president is expected to leave j2 as "true,true".
            c.Enviar("Jurado/CrearJurado", "Jurado/DelegarPresidencia", "id", j2.ToString(), "siglas", D.Siglas);
            Assert.Equal("true,true", Sitio.Escalar("SELECT j.\"Presidente\" || ',' || u.\"IsJurado\" FROM dbo.\"Juradoes\" j JOIN dbo.\"AspNetUsers\" u ON u.\"Id\" = j.\"UsuarioId\" WHERE j.\"JuradoID\" = @p0", j2));
            Assert.Contains("Correo: ", Ver(c, "Jurado/Perfil?userID=" + u2));
            // Once u2 has an assignment row, u2 should no longer appear on the unassigned list.
            Sitio.Escalar("INSERT INTO dbo.\"JuradoInstitucions\" (\"JuradoID\", \"InstitucionPostulanteID\", \"PremioID\", \"Estado\", \"FechaModificacion\") VALUES (@p0, @p1, @p2, true, now())", j2, ip, D.Propio);
            Assert.DoesNotContain(n2, Ver(c, "Jurado/SinAsignacion?premioID=" + D.Propio));
            var indice = Ver(c, "Jurado/Index");
            Assert.Contains("Perfil?userID=" + u2, indice);
            Assert.Contains("value=\"Delegar presidencia\"", indice);
        }

        [Fact]
        public void DelegarPresidenciaNoRedirigeFueraDelSitio()
        {
            var j = Jurado(Sitio.Cliente().Sesion("JURADO"), D.Propio);
            var c = SinRedirecciones();
            c.Sesion("ADMIN");
            // An off-site url must not be followed; the response is a redirect to /Jurado instead.
            var r = c.Enviar("Jurado/CrearJurado", "Jurado/DelegarPresidencia", "id", j.ToString(), "siglas", D.Siglas, "url", "http://otro.example/x");
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            Assert.Equal("/Jurado", r.Headers.Location.OriginalString);
        }

        [Fact]
        public void AsignarMemoriasAJurados()
        {
            var usuario = Sitio.Cliente().Sesion("JURADO");
            var correo = (string)Sitio.Escalar("SELECT \"Email\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", usuario);
            var j = Jurado(usuario, D.Pimp);
            string alta = "Alta " + Nuevo(), baja = "Baja " + Nuevo();
            // The two applications score 300 and 90 in total (3 × 100 and 3 × 30). The next page
            // is expected to offer only the 300 one.
            var ip = Memoria(alta, 100);
            Memoria(baja, 30);
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var pagina = Ver(c, "JuradoInstitucion/CrearEquipoJurado/" + j);
            Assert.Contains(alta, pagina);
            Assert.DoesNotContain(baja, pagina);

            // Posting ListaPostulantes assigns the listed application to the juror. The edit page
            // then shows it checked.
            var r = c.Post("JuradoInstitucion/EditarEquipoJurado", "JuradoID", j.ToString(), "PremioID", D.Pimp.ToString(), "ListaPostulantes", ip.ToString());
            Assert.Contains(alta, Texto(r));
            Assert.Contains("checked", Ver(c, "JuradoInstitucion/EditarEquipoJurado/" + j));
            // Generating the score data is expected to answer "True" and to write a sheet whose
            // comment JSON has a slot for each criterion.
            Assert.Equal("True", Ver(c, "JuradoInstitucion/GenerarDatosPuntuacion?juradoID=" + j));
            var json = (string)Sitio.Escalar("SELECT \"ComentarioJurado\" FROM dbo.\"GuiaPostulantePuntuacionPimps\" WHERE \"InstitucionPostulanteID\" = @p0 AND \"Estado\"", ip);
            foreach (var criterio in D.Criterios)
                Assert.Contains("\"CriterioID\":" + criterio + ",", json);

            Assert.Contains("True", Ver(c, "JuradoInstitucion/EnviarNotificacionJuradosAsignados/" + j));
            // Outgoing mail is read from this log file. Each message there is preceded by "MESSAGE
            // FOLLOWS", and its header lines are written as b'...'.
            var correos = File.ReadAllText("/tmp/proyectocalidad-mail.log");
            Assert.Contains("b'To: " + correo + "'", correos);
            // One message is expected to go to pimp@localhost and to list the assigned application
            // as an <li> item.
            Assert.Contains(correos.Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None), m => m.Contains("To: pimp@localhost") && m.Contains("<li>" + alta + "</li>"));

            // With the juror's email cleared, the notification is expected to report "Hubo un
            // error".
            Sitio.Escalar("UPDATE dbo.\"AspNetUsers\" SET \"Email\" = '' WHERE \"Id\" = @p0", usuario);
            Assert.Contains("Hubo un error", Ver(c, "JuradoInstitucion/EnviarNotificacionJuradosAsignados/" + j));

            // Posting with no ListaPostulantes removes the assignment; both the link and its score
            // sheet end up with Estado false.
            c.Post("JuradoInstitucion/EditarEquipoJurado", "JuradoID", j.ToString(), "PremioID", D.Pimp.ToString());
            Assert.Equal("false,false", Sitio.Escalar("SELECT ji.\"Estado\" || ',' || p.\"Estado\" FROM dbo.\"JuradoInstitucions\" ji JOIN dbo.\"GuiaPostulantePuntuacionPimps\" p ON p.\"JuradoInstitucionID\" = ji.\"JuradoInstitucionID\" WHERE ji.\"JuradoID\" = @p0", j));
        }

        [Fact]
        public void ComentarioGeneralDelJurado()
        {
            var c = Sitio.Cliente();
            var j = Jurado(c.Sesion("JURADO"), D.Pimp);
            var nombre = "Comentada " + Nuevo();
            var ip = Memoria(nombre, 100);
            // The comment page has no file field, so pdf is null. Saving redirects to the list of
            // applications in deliberation.
            var r = Formulario(c, "JuradoComentarioGeneral/CrearJuradoComentario?InstitucionPostulanteID=" + ip, "JuradoComentarioGeneral/GuardarJuradoComentario", null, "Comentario", "Muy buena " + nombre);
            Assert.Equal("/InstitucionPostulante", r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Postulaciones en deliberación", Texto(r));
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"JuradoComentarioGenerals\" WHERE \"InstitucionPostulanteID\" = @p0 AND \"JuradoID\" = @p1 AND \"PremioID\" = @p2 AND \"Comentario\" = @p3", ip, j, D.Pimp, "Muy buena " + nombre));
            Assert.Contains("Muy buena " + nombre, Ver(c, "JuradoComentarioGeneral/JuradoComentario/" + ip));
            Assert.Contains("Muy buena " + nombre, Ver(c, "JuradoComentarioGeneral/IndexByJurado"));
            Assert.Contains("Muy buena " + nombre, Ver(c, "JuradoComentarioGeneral/CrearJuradoComentario?InstitucionPostulanteID=" + ip));
            // A second juror posts a comment on the same application, but only the first juror's
            // comment is expected to remain stored.
            var otro = Sitio.Cliente();
            Jurado(otro.Sesion("JURADO"), D.Pimp);
            Formulario(otro, "JuradoComentarioGeneral/CrearJuradoComentario?InstitucionPostulanteID=" + ip, "JuradoComentarioGeneral/GuardarJuradoComentario", null, "Comentario", "Otro " + nombre);
            Assert.Equal("Muy buena " + nombre, Sitio.Escalar("SELECT string_agg(\"Comentario\", '|') FROM dbo.\"JuradoComentarioGenerals\" WHERE \"InstitucionPostulanteID\" = @p0", ip));
        }

        /// <summary>
        /// A minimal PDF: just the header line and the end-of-file marker.
        /// </summary>
        static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");

        [Fact]
        public void ActaDeDeliberacion()
        {
            var c = Sitio.Cliente();
            c.Sesion("SECRETARIA-JURADO");
            // The template download is expected to begin with the ZIP signature "PK".
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(c.GetAsync("ActaDeliberacion/DescargarPlantilla?siglas=PIMP").Result.Content.ReadAsByteArrayAsync().Result, 0, 2));
            var r = Formulario(c, "ActaDeliberacion/CrearActaDeliberacion?siglas=PIMP", "ActaDeliberacion/EditarActaDeliberaion", Pdf);
            Assert.Equal("/ActaDeliberacion/ActaDeliberacion", r.RequestMessage.RequestUri.AbsolutePath);
            // The newest record named acta.pdf is taken as the one just uploaded.
            var id = Id("SELECT max(\"ReporteActaDeliberacionID\") FROM dbo.\"ReporteActaDeliberacions\" WHERE \"DocumentoNombre\" = 'acta.pdf'");
            Assert.Contains("DescargarActaDeliberacion/" + id, Texto(r));
            // The downloaded bytes must equal the uploaded bytes exactly.
            Assert.Equal(Pdf, c.GetAsync("ActaDeliberacion/DescargarActaDeliberacion/" + id).Result.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void SoloElPresidenteDelJuradoCargaElActa()
        {
            var c = Sitio.Cliente();
            // Presidente is stored as NULL, which the upload must treat as not being president.
            var j = Jurado(c.Sesion("JURADO"), D.Pimp, null);
            var antes = Sitio.Escalar("SELECT count(*) FROM dbo.\"ReporteActaDeliberacions\"");
            var r = Formulario(c, "ActaDeliberacion/CrearActaDeliberacion?siglas=PIMP", "ActaDeliberacion/EditarActaDeliberaion", Pdf);
            // The upload is refused and the count of records must not change.
            Assert.Contains("Acceso Denegado", Texto(r));
            Assert.Equal(antes, Sitio.Escalar("SELECT count(*) FROM dbo.\"ReporteActaDeliberacions\""));
            // Once the juror is president, the same upload is accepted.
            Sitio.Escalar("UPDATE dbo.\"Juradoes\" SET \"Presidente\" = true WHERE \"JuradoID\" = @p0", j);
            r = Formulario(c, "ActaDeliberacion/CrearActaDeliberacion?siglas=PIMP", "ActaDeliberacion/EditarActaDeliberaion", Pdf);
            Assert.Equal("/ActaDeliberacion/ActaDeliberacion", r.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void TableroDelJuradoPimp()
        {
            var c = Sitio.Cliente();
            var j = Jurado(c.Sesion("JURADO"), D.Pimp);
            string asignada = "Asignada " + Nuevo(), otra = "Otra " + Nuevo();
            var ip = Memoria(asignada, 100);
            Memoria(otra, 100);
            // Only the first application is assigned, so the juror's board must list it and not
            // the other one.
            Asignar(j, ip);
            var pagina = Ver(c, "InstitucionPostulantePimp/Index?siglas=PIMP");
            Assert.Contains(asignada, pagina);
            Assert.DoesNotContain(otra, pagina);
            // "No existe" and "No hay documento" are expected because the application has no
            // uploaded memory or final report.
            Assert.Contains("No existe", Ver(c, "InstitucionPostulantePimp/VerMemoria?institucionPostulanteID=" + ip));
            var r = c.GetAsync("InstitucionPostulantePimp/VerinformeRetornoFinal?InstitucionPostulanteID=" + ip).Result;
            Assert.Contains("No hay documento", Texto(r));
            var ajeno = SinRedirecciones();
            ajeno.Sesion("POSTULANTE");
            // Concatenating with "" turns a missing Location into an empty string, so the check
            // fails rather than throwing.
            Assert.Contains("Account/Login", "" + ajeno.GetAsync("InstitucionPostulantePimp/VerMemoria?institucionPostulanteID=" + ip).Result.Headers.Location);
            Assert.Contains("Account/Login", "" + ajeno.GetAsync("InstitucionPostulantePimp/VerinformeRetornoFinal?InstitucionPostulanteID=" + ip).Result.Headers.Location);

            var admin = Sitio.Cliente();
            admin.Sesion("ADMIN");
            // The admin board lists both applications, assigned or not.
            pagina = Ver(admin, "InstitucionPostulantePimp/Index?siglas=PIMP");
            Assert.Contains(asignada, pagina);
            Assert.Contains(otra, pagina);
        }

        [Fact]
        public void RevisionDeLaGuiaPorElJurado()
        {
            var c = Sitio.Cliente();
            var j = Jurado(c.Sesion("JURADO"), D.Pimp);
            var nombre = "Guia " + Nuevo();
            var ip = Memoria(nombre, 100);
            Asignar(j, ip);
            // g1 is the guide row of the first sub-criterion, example "Ejemplo 1.1".
            var g1 = Id("SELECT \"GuiaPostulanteID\" FROM dbo.\"GuiaPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0 AND \"SubCriterioID\" = @p1", ip, D.Sub[0]);
            // The evidence points to a file that does not exist, so viewing it is expected to
            // answer "No existe".
            var ev = Id("INSERT INTO dbo.\"Evidencias\" (\"GuiaPostulanteID\", \"InstitucionPostulanteID\", \"EjemploID\", \"FechaAgregada\", \"RutaEvidencia\") VALUES (@p0, @p1, 0, now(), 'no-esta.pdf') RETURNING \"EvidenciaID\"", g1, ip);
            Assert.Contains("Ejemplo 3.1", Ver(c, "GuiaPostulantePimp/Index?InstitucionPostulanteID=" + ip));
            Assert.Contains("Criterio de prueba 2", Ver(c, "GuiaPostulantePimp/ComentarCriterio?CriterioID=" + D.Criterios[1] + "&institucionPostulanteID=" + ip));

            // Starting the evaluation redirects to GenerarComentarios. That page is checked for
            // the example, the evidence link and the juror's hidden id.
            var r = c.GetAsync("GuiaPostulantePimp/IniciarEvaluacion?subCriterioID=" + D.Sub[0] + "&InstitucionPostulanteID=" + ip + "&criterioSeleccionado=" + D.Criterios[0]).Result;
            Assert.StartsWith("/GuiaPostulantePimp/GenerarComentarios", r.RequestMessage.RequestUri.AbsolutePath);
            var pagina = Texto(r);
            Assert.Contains("Ejemplo 1.1", pagina);
            Assert.Contains("GuardarComentariosJuradoJson", pagina);
            Assert.Contains("VerEvidencia/" + ev, pagina);
            Assert.Contains("name=\"JuradoID\" value=\"" + j + "\"", pagina);
            // The page reached by the redirect is then used as the form page for the JSON save.
            var revisar = r.RequestMessage.RequestUri.PathAndQuery;
            Assert.Equal("True", Texto(c.Enviar(revisar, "GuiaPostulantePimp/GuardarComentariosJuradoJson", "CriterioID", D.Criterios[0].ToString(), "InstitucionPostulanteID", ip.ToString(), "JuradoID", j.ToString(), "PuntosFuertes", "Fuerte " + nombre, "AreaMejora", "Mejorar")));
            var otro = Sitio.Cliente();
            Jurado(otro.Sesion("JURADO"), D.Pimp);
            // Another juror posting with j's JuradoID gets "False", and j's saved strengths text
            // remains in the sheet JSON.
            Assert.Equal("False", Texto(otro.Enviar(revisar, "GuiaPostulantePimp/GuardarComentariosJuradoJson", "CriterioID", D.Criterios[0].ToString(), "InstitucionPostulanteID", ip.ToString(), "JuradoID", j.ToString(), "PuntosFuertes", "Otro", "AreaMejora", "Otro")));
            Assert.Contains("\"JuradoID\":" + j + ",\"PuntosFuertes\":\"Fuerte " + nombre + "\"", (string)Sitio.Escalar("SELECT \"ComentarioJurado\" FROM dbo.\"GuiaPostulantePuntuacionPimps\" WHERE \"InstitucionPostulanteID\" = @p0", ip));
            Assert.Contains("Fuerte " + nombre, Ver(c, "GuiaPostulantePimp/Index?InstitucionPostulanteID=" + ip));

            // From the first example, SiguienteEjemplo is expected to show "Ejemplo 2.1", and
            // AnteriorEjemplo "Ejemplo 1.1".
            Assert.Contains("Ejemplo 2.1", Ver(c, "GuiaPostulantePimp/SiguienteEjemplo?guiaPostulanteID=" + g1 + "&institucionPostulanteID=" + ip));
            Assert.Contains("Ejemplo 1.1", Ver(c, "GuiaPostulantePimp/AnteriorEjemplo?guiaPostulanteID=" + g1 + "&institucionPostulanteID=" + ip));
            Assert.Contains("No existe", Ver(c, "GuiaPostulantePimp/VerEvidencia/" + ev));
        }

        [Fact]
        public void PuntuacionDelJuradoPimp()
        {
            var c = Sitio.Cliente();
            var j = Jurado(c.Sesion("JURADO"), D.Pimp);
            // Without Asignar there is no score sheet, so the page redirects to the board with
            // "Tabla de puntuación no generada".
            var sinTabla = Memoria("Sin tabla " + Nuevo(), 100);
            var r = c.GetAsync("GuiaPostulantePuntuacionPimp/CalificarCriterioPIMP?institucionPostulanteID=" + sinTabla).Result;
            Assert.Equal("/InstitucionPostulantePimp", r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Tabla de puntuación no generada", Texto(r));

            var ip = Memoria("Calificada " + Nuevo(), 100);
            Asignar(j, ip);
            var pagina = Ver(c, "GuiaPostulantePuntuacionPimp/CalificarCriterioPIMP?institucionPostulanteID=" + ip);
            Assert.Contains("Criterio de prueba 3", pagina);
            // The sheet id is read from the hidden field of the scoring form.
            var id = Regex.Match(pagina, "name=\"GuiaPostulantePuntuacionPimpID\" value=\"(\\d+)\"").Groups[1].Value;
            // Only two scores are posted; the next query checks that they are stored as 7 and 9.
            r = c.Post("GuiaPostulantePuntuacionPimp/GuardarPuntuacion", "GuiaPostulantePuntuacionPimpID", id, "institucionPostulanteID", ip.ToString(),
                "PuntuacionCriterioDos", "7", "PuntuacionCriterioOcho", "9");
            Assert.Contains("Évaluación registrada", Texto(r));
            Assert.Equal("7,9", Sitio.Escalar("SELECT \"PuntuacionCriterioDos\" || ',' || \"PuntuacionCriterioOcho\" FROM dbo.\"GuiaPostulantePuntuacionPimps\" WHERE \"GuiaPostulantePuntuacionPimpID\" = @p0", int.Parse(id)));
            // A post without comment fields must keep the existing comment slots, including the
            // third criterion's.
            Assert.Contains("\"CriterioID\":" + D.Criterios[2] + ",", (string)Sitio.Escalar("SELECT \"ComentarioJurado\" FROM dbo.\"GuiaPostulantePuntuacionPimps\" WHERE \"GuiaPostulantePuntuacionPimpID\" = @p0", int.Parse(id)));
            // Indexed ComentarioJurado[0] fields post one comment; its text "Puntual" then shows
            // on the scoring page.
            c.Post("GuiaPostulantePuntuacionPimp/GuardarPuntuacion", "GuiaPostulantePuntuacionPimpID", id, "PuntuacionCriterioUno", "5",
                "ComentarioJurado[0].CriterioID", D.Criterios[0].ToString(), "ComentarioJurado[0].InstitucionPostulanteID", ip.ToString(), "ComentarioJurado[0].JuradoID", j.ToString(), "ComentarioJurado[0].PuntosFuertes", "Puntual");
            Assert.Equal(5, Sitio.Escalar("SELECT \"PuntuacionCriterioUno\" FROM dbo.\"GuiaPostulantePuntuacionPimps\" WHERE \"GuiaPostulantePuntuacionPimpID\" = @p0", int.Parse(id)));
            Assert.Contains("Puntual", Ver(c, "GuiaPostulantePuntuacionPimp/CalificarCriterioPIMP?institucionPostulanteID=" + ip));

            // With the comment JSON cleared to NULL, the guide, criterion and scoring pages must
            // still render.
            Sitio.Escalar("UPDATE dbo.\"GuiaPostulantePuntuacionPimps\" SET \"ComentarioJurado\" = NULL WHERE \"GuiaPostulantePuntuacionPimpID\" = @p0", int.Parse(id));
            Assert.Contains("Ejemplo 3.1", Ver(c, "GuiaPostulantePimp/Index?InstitucionPostulanteID=" + ip));
            Assert.Contains("Criterio de prueba 2", Ver(c, "GuiaPostulantePimp/ComentarCriterio?CriterioID=" + D.Criterios[1] + "&institucionPostulanteID=" + ip));
            Assert.Contains("Puntuación de Calificada", Ver(c, "GuiaPostulantePuntuacionPimp/CalificarCriterioPIMP?institucionPostulanteID=" + ip));
        }
    }
}
