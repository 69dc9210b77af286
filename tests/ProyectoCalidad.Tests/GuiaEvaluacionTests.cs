/*
 * Exercises the guide-evaluation pages. It covers an application's guide before and after the
 * visit, and per-example evaluator comments kept as JSON in the guide row. It also covers
 * sub-criterion scoring and its validation, PPC scoring of an example, creating a guide row with
 * an evidence upload, and the score summary. One lazily built Datos, shared by every test in the
 * class, seeds all rows and holds the signed-in evaluator's client. Tests rebuild forms from
 * returned HTML with Formulario, post them back, and check decoded HTML and database columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class GuiaEvaluacionTests
    {
        /// <summary>
        /// Built on the first access to d, so the seeding and the evaluator's sign-in happen once
        /// for the whole class.
        /// </summary>
        static readonly Lazy<Datos> datos = new Lazy<Datos>(() => new Datos());
        /// <summary>
        /// The site's src folder, three levels up from the test output directory; the tests put
        /// memoria and evidence files in its Memorias and Evidencias subfolders for the pages to
        /// return.
        /// </summary>
        static readonly string sitio = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../src"));
        Datos d => datos.Value;

        // An edition with a guide (one criterion, one sub-criterion, two examples), an application with its guide rows,
        // a team with the signed-in evaluator and a coordinator, and one scoring sheet each; a second application for the guide row created with its evidence.
        class Datos
        {
            /// <summary>
            /// The evaluator's client; Sesion in the constructor signs it in, and most tests reuse
            /// it.
            /// </summary>
            public HttpClient c = Sitio.Cliente();
            /// <summary>
            /// u is a random eight-character suffix appended to every name this seeding creates.
            /// </summary>
            public string u = Guid.NewGuid().ToString("N").Substring(0, 8), nombre;
            /// <summary>
            /// ev and hoja are the signed-in evaluator's record and sheet; gp1 and gp2 are the
            /// guide rows for examples a and b of sub-criterion 1.1.
            /// </summary>
            public int premio, guia, crit, sub, ej1, ej2, ip, ip2, institucion2, gp1, gp2, ev, hoja;

            public Datos()
            {
                nombre = "Institución " + u;
                // Signs the client in as an external evaluator and keeps the user id for the
                // evaluator record below.
                var usuario = c.Sesion("EVALUADOR-EXTERNO");
                premio = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '2026', true, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"", "Premio " + u);
                guia = Id("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, true) RETURNING \"GuiaID\"", "Guía " + u);
                var pg = Id("INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Estado\") VALUES (@p0, @p1, true) RETURNING \"PremioGuiaID\"", premio, guia);
                crit = Id("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") VALUES ('C1', 'Liderazgo', true, @p0) RETURNING \"CriterioID\"", guia);
                sub = Id("INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"CriterioID\") VALUES ('1.1', 'Dirección', true, @p0) RETURNING \"SubCriterioID\"", crit);
                ej1 = Id("INSERT INTO dbo.\"Ejemploes\" (\"Codigo\", \"Descripcion\", \"Estado\", \"SubCriterioID\") VALUES ('a', 'Ejemplo uno', true, @p0) RETURNING \"EjemploID\"", sub);
                ej2 = Id("INSERT INTO dbo.\"Ejemploes\" (\"Codigo\", \"Descripcion\", \"Estado\", \"SubCriterioID\") VALUES ('b', 'Ejemplo dos', true, @p0) RETURNING \"EjemploID\"", sub);
                // InstitucionID is one more than the highest stored value, so each application
                // gets an institution id no other row uses, and ip2 gets ip's value plus one.
                const string postulacion = "INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") "
                    + "SELECT @p0, 'ACEPTADA', COALESCE(max(\"InstitucionID\"), 0) + 1, @p1, @p2 FROM dbo.\"InstitucionPostulantes\" RETURNING \"InstitucionPostulanteID\"";
                ip = Id(postulacion, nombre, premio, pg);
                // ip2 shares the guide link; its name, ending in " B", is the folder that evidence
                // uploaded for it is expected to land in.
                ip2 = Id(postulacion, nombre + " B", premio, pg);
                institucion2 = Id("SELECT \"InstitucionID\" FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0", ip2);
                // Guide rows of application ip, one per example, each carrying copies of the
                // criterion, sub-criterion and example codes.
                const string fila = "INSERT INTO dbo.\"GuiaPostulantes\" (\"InstitucionPostulanteID\", \"PremioID\", \"GuiaID\", \"CriterioID\", \"CriterioCodigo\", \"SubCriterioID\", \"SubCriterioCodigo\", \"EjemploID\", \"EmeploCodigo\", \"Ejemplo\") "
                    + "VALUES (@p0, @p1, @p2, @p3, 'C1', @p4, '1.1', @p5, @p6, @p7) RETURNING \"GuiaPostulanteID\"";
                gp1 = Id(fila, ip, premio, guia, crit, sub, ej1, "a", "Ejemplo uno");
                gp2 = Id(fila, ip, premio, guia, crit, sub, ej2, "b", "Ejemplo dos");
                var equipo = Id("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Estado\", \"PremioID\") VALUES (@p0, true, @p1) RETURNING \"EquipoID\"", "Equipo " + u, premio);
                // The team's assignment to ip, with the visit approval and the visit form already
                // complete.
                var ee = Id("INSERT INTO dbo.\"EquipoEvaluadors\" (\"EquipoID\", \"PremioID\", \"InstitucionPostulanteID\", \"Estado\", \"FechaHoraCreacion\", \"FechaHoraVisita\", \"AprobacionVisita\", \"FormularioVisita\") "
                    + "VALUES (@p0, @p1, @p2, true, now(), now(), 'APROBADA', 'COMPLETADO') RETURNING \"EquipoEvaluadorID\"", equipo, premio, ip);
                // A coordinator user inserted directly, with Id equal to UserName; only its Id is
                // used afterwards.
                Sitio.Escalar("INSERT INTO dbo.\"AspNetUsers\" (\"Id\", \"UserName\", \"Nombre\", \"Apellido\", \"Aspirante\", \"IsJurado\", \"IsActive\") VALUES (@p0, @p0, 'Ana', 'Pérez', false, false, true)", "coord" + u);
                const string evaluador = "INSERT INTO dbo.\"EvaluadorPremios\" (\"UsuarioID\", \"PremioID\", \"EquipoID\", \"EquipoEvaluadorID\", \"IsActive\", \"IsManager\", \"IsNew\") VALUES (@p0, @p1, @p2, @p3, true, @p4, false) RETURNING \"EvaluadorPremioID\"";
                // The signed-in user is a plain evaluator and the coordinator is a manager, both
                // in the same team and assignment.
                ev = Id(evaluador, usuario, premio, equipo, ee, false);
                var coordinador = Id(evaluador, "coord" + u, premio, equipo, ee, true);
                // @p6 fills all eight scores, before and after the visit, with one value.
                const string hojaSql = "INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"NombreEvaluador\", \"EquipoEvaluadorID\", \"EquipoID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", "
                    + "\"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"Comentario\", \"FechaHora\", \"Estado\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p6, @p6, @p6, @p6, @p6, @p6, @p6, 'Bien', now(), true) RETURNING \"GuiaPostulantePuntuacionID\"";
                // The evaluator's sheet starts at 0 everywhere and the coordinator's at 50.
                hoja = Id(hojaSql, ip, sub, ev, "Evaluador " + u, ee, equipo, 0m);
                Id(hojaSql, ip, sub, coordinador, "Ana Pérez", ee, equipo, 50m);
            }
        }

        /// <summary>
        /// Runs a statement through Sitio.Escalar and converts its single result to int.
        /// </summary>
        static int Id(string sql, params object[] valores) => Convert.ToInt32(Sitio.Escalar(sql, valores));

        /// <summary>
        /// Blocks on the response body and returns it as text.
        /// </summary>
        static string Texto(HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Decodes HTML entities first, so accented text and quotes match however the page encodes
        /// them.
        /// </summary>
        static void Tiene(string esperado, string html) => Assert.Contains(esperado, WebUtility.HtmlDecode(html));

        /// <summary>
        /// Regex counterpart of Tiene, also run on the decoded page.
        /// </summary>
        static void Coincide(string patron, string html) => Assert.Matches(patron, WebUtility.HtmlDecode(html));

        // Evaluator's sheet 80 before and 100 after the visit; the coordinator's is 50 in both.
        void FijarPuntuaciones() => Sitio.Escalar("UPDATE dbo.\"GuiaPostulantePuntuacions\" SET \"PuntuacionP\" = 80, \"PuntuacionD\" = 80, \"PuntuacionC\" = 80, \"PuntuacionA\" = 80, "
            + "\"PuntuacionPPostVisita\" = 100, \"PuntuacionDPostVisita\" = 100, \"PuntuacionCPostVisita\" = 100, \"PuntuacionAPostVisita\" = 100 WHERE \"GuiaPostulantePuntuacionID\" = @p0", d.hoja);

        // The inputs of a page's form, as a browser would send them, with some values replaced.
        static string[] Formulario(string html, params string[] cambios)
        {
            // Only input tags whose name attribute comes before their value attribute are
            // captured. A repeated name keeps its last value, and textarea or select fields are
            // not read.
            var campos = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*?name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\""))
                campos[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // cambios are name/value pairs that replace captured fields or add new ones.
            for (int i = 0; i < cambios.Length; i += 2) campos[cambios[i]] = cambios[i + 1];
            // Flattened into the alternating name, value array that Post takes after the path.
            return campos.SelectMany(k => new[] { k.Key, k.Value }).ToArray();
        }

        /// <summary>
        /// Reads one column of the evaluator's sheet; columna becomes a quoted identifier in the
        /// query text.
        /// </summary>
        object Hoja(string columna) => Sitio.Escalar("SELECT \"" + columna + "\" FROM dbo.\"GuiaPostulantePuntuacions\" WHERE \"GuiaPostulantePuntuacionID\" = @p0", d.hoja);

        /// <summary>
        /// With the scores fixed, the index shows the pre-visit mean, (80 + 50) / 2 = 65.00. The
        /// total and the post-visit page show the post-visit mean, (100 + 50) / 2 = 75.00. The
        /// memoria and evidence files written below must come back as the same text through
        /// VerMemoria and VerEvidencia.
        /// </summary>
        [Fact]
        public void GuiaDeLaMemoriaAntesYDespuesDeLaVisita()
        {
            FijarPuntuaciones();
            var memoria = "memoria-" + d.u + ".pdf";
            var evidencia = "evidencia-" + d.u + ".pdf";
            // Registers the memoria file name for the application and an evidence for example a,
            // so the pages can link to and serve them.
            Sitio.Escalar("INSERT INTO dbo.\"MemoriaGuiaPostulantes\" (\"InstitucionPostulanteID\", \"RutaMemoria\", \"UltimaActualizacion\") VALUES (@p0, @p1, now())", d.ip, memoria);
            var idEvidencia = Id("INSERT INTO dbo.\"Evidencias\" (\"GuiaPostulanteID\", \"InstitucionPostulanteID\", \"EjemploID\", \"FechaAgregada\", \"RutaEvidencia\") VALUES (@p0, @p1, @p2, now(), @p3) RETURNING \"EvidenciaID\"", d.gp1, d.ip, d.ej1, evidencia);
            // Creates the folders when absent, so the writes below cannot fail on a missing
            // folder.
            Directory.CreateDirectory(Path.Combine(sitio, "Memorias"));
            Directory.CreateDirectory(Path.Combine(sitio, "Evidencias"));
            File.WriteAllText(Path.Combine(sitio, "Memorias", memoria), "%PDF memoria");
            File.WriteAllText(Path.Combine(sitio, "Evidencias", evidencia), "%PDF evidencia");
            try
            {
                var antes = d.c.Get("GuiaPostulantes/Index?InstitucionPostulanteID=" + d.ip);
                Tiene(d.nombre, antes);
                Tiene("Ejemplo dos", antes);
                Tiene("Puntuación: 65.00", antes);
                Tiene("(total: 75.00)", antes);
                Tiene("Ana Pérez (coordinador)", antes);
                Tiene("VerMemoria", antes);
                Tiene("Después de la visita: 75.00", d.c.Get("GuiaPostulantes/IndexPostVisita?InstitucionPostulanteID=" + d.ip));
                // GuiaInstitucion takes the institution id, not the application id, so it is read
                // from ip's row.
                Tiene("Ejemplo uno", d.c.Get("GuiaPostulantes/GuiaInstitucion?InstitucionPublicaID=" + Id("SELECT \"InstitucionID\" FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0", d.ip)));
                Tiene(evidencia, d.c.Get("GuiaPostulantes/EditarEjemplo?id=" + d.ej1 + "&guiaPostulanteID=" + d.gp1));
                Assert.Equal("%PDF evidencia", d.c.Get("GuiaPostulantes/VerEvidencia/" + idEvidencia));
                Assert.Equal("%PDF memoria", d.c.Get("GuiaPostulantes/VerMemoria?InstitucionPostulanteID=" + d.ip));
            }
            finally
            {
                // The files are removed even when an assertion above fails.
                File.Delete(Path.Combine(sitio, "Memorias", memoria));
                File.Delete(Path.Combine(sitio, "Evidencias", evidencia));
            }
        }

        /// <summary>
        /// Comments are saved per example as JSON in the guide row's Comentario column, and saving
        /// again for the same evaluator replaces that evaluator's entry. Save-and-next answers with
        /// the link to the following example, which stays on gp2 for the last example.
        /// </summary>
        [Fact]
        public void ComentariosDelEvaluadorPorEjemplo()
        {
            var iniciar = "GuiaPostulantes/IniciarEvaluacion?subCriterioID=" + d.sub + "&InstitucionPostulanteID=" + d.ip + "&criterioSeleccionado=" + d.crit;
            var pagina = d.c.Get(iniciar);
            Tiene("Ejemplo uno", pagina);
            Tiene("GuardarAndSiguienteComentariosEvaluadoresJson", pagina);
            // Posts the page's own form with three comment fields filled in.
            var campos = Formulario(pagina, "Fortalezas", "Visión clara", "InformRetorno", "Mejorar el seguimiento", "PuntoDeVista", "Bueno");
            Assert.Equal("True", Texto(d.c.Post("GuiaPostulantes/GuardarComentariosEvaluadoresJson", campos)));
            // The second save sends a new Fortalezas, and the JSON below must hold it and no
            // longer the first text.
            var siguiente = Texto(d.c.Post("GuiaPostulantes/GuardarAndSiguienteComentariosEvaluadoresJson", Formulario(pagina, "Fortalezas", "Visión compartida")));
            Tiene("guiaPostulanteID=" + d.gp2, siguiente);
            var json = (string)Sitio.Escalar("SELECT \"Comentario\" FROM dbo.\"GuiaPostulantes\" WHERE \"GuiaPostulanteID\" = @p0", d.gp1);
            Tiene("\"EvaluadorID\":" + d.ev, json);
            Tiene("Visión compartida", json);
            Assert.DoesNotContain("Visión clara", json);
            // Reopening the sub-criterion still starts at the first example.
            Tiene("Ejemplo uno", d.c.Get(iniciar));
            var segundo = d.c.Get(siguiente);
            Tiene("Ejemplo dos", segundo);
            // The second example offers a way back to the previous one.
            Tiene("AnteriorEjemplo", segundo);
            Tiene("guiaPostulanteID=" + d.gp2, Texto(d.c.Post("GuiaPostulantes/GuardarAndSiguienteComentariosEvaluadoresJson", Formulario(segundo, "Fortalezas", "Última"))));
            // An evaluator also in another award works under this award's record; a visitor not signed in saves nothing; an example not in the guide leads back to the guide.
            var otro = Sitio.Cliente();
            var usuario = otro.Sesion("EVALUADOR-EXTERNO");
            // A second, inactive edition with its own evaluator record for the same user; the page
            // must still pick ev2, the record in this edition.
            var otroPremio = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '2025', false, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"", "Otro " + d.u);
            const string alta = "INSERT INTO dbo.\"EvaluadorPremios\" (\"UsuarioID\", \"PremioID\", \"EquipoID\", \"EquipoEvaluadorID\", \"IsActive\", \"IsManager\", \"IsNew\") SELECT @p0, @p1, {0}, 0, true, false, false RETURNING \"EvaluadorPremioID\"";
            Id(string.Format(alta, "NULL"), usuario, otroPremio);
            // The subquery copies the team of the seeded record d.ev, so ev2 sits in the same
            // team.
            var ev2 = Id(string.Format(alta, "(SELECT \"EquipoID\" FROM dbo.\"EvaluadorPremios\" WHERE \"EvaluadorPremioID\" = @p2)"), usuario, d.premio, d.ev);
            // A guide row whose application, sub-criterion and example are all 0, used as the
            // target of a save with no session.
            var vacia = Id("INSERT INTO dbo.\"GuiaPostulantes\" (\"InstitucionPostulanteID\", \"PremioID\", \"GuiaID\", \"CriterioID\", \"CriterioCodigo\", \"SubCriterioID\", \"SubCriterioCodigo\", \"EjemploID\") VALUES (0, @p0, @p1, @p2, 'C9', 0, '9.9', 0) RETURNING \"GuiaPostulanteID\"", d.premio, d.guia, d.crit);
            // The same flow runs on the three guide controllers; the final checks show gp1 holding
            // a single entry for ev2 with the last text saved.
            foreach (var g in new[] { "GuiaPostulantes", "GuiaPostulantesPPC", "GuiaPostulantesPPCpdca" })
            {
                Tiene(d.nombre, otro.Get(g + "/IndexPostVisita?InstitucionPostulanteID=" + d.ip));
                var p = otro.Get(g + "/IniciarEvaluacion?subCriterioID=" + d.sub + "&InstitucionPostulanteID=" + d.ip + "&criterioSeleccionado=" + d.crit);
                Tiene("name=\"EvaluadorID\" type=\"hidden\" value=\"" + ev2 + "\"", p);
                otro.Post(g + "/GuardarComentariosEvaluadoresJson", Formulario(p, "Fortalezas", "Primera " + g));
                otro.Post(g + "/GuardarComentariosEvaluadoresJson", Formulario(p, "Fortalezas", "Segunda " + g));
                // A client with no session posts for the empty row; the final check expects that
                // row's Comentario to stay NULL.
                Sitio.Cliente().Post(g + "/GuardarAndSiguienteComentariosEvaluadoresJson", "GuiaPostulanteID", vacia.ToString(), "InstitucionPostulanteID", "0", "Fortalezas", "Sin sesión");
                // guiaPostulanteID 0 names no guide row, so next and previous both lead back to
                // the application's guide, which shows its name.
                Tiene(d.nombre, otro.Get(g + "/SiguienteEjemplo?guiaPostulanteID=0&institucionPostulanteID=" + d.ip));
                Tiene(d.nombre, otro.Get(g + "/AnteriorEjemplo?guiaPostulanteID=0&institucionPostulanteID=" + d.ip));
            }
            json = (string)Sitio.Escalar("SELECT \"Comentario\" FROM dbo.\"GuiaPostulantes\" WHERE \"GuiaPostulanteID\" = @p0", d.gp1);
            // \b stops ev2's id from also matching a longer id that begins with the same digits.
            Assert.Single(Regex.Matches(json, "\"EvaluadorID\":" + ev2 + "\\b"));
            Tiene("Segunda GuiaPostulantesPPCpdca", json);
            Assert.Equal(DBNull.Value, Sitio.Escalar("SELECT \"Comentario\" FROM dbo.\"GuiaPostulantes\" WHERE \"GuiaPostulanteID\" = @p0", vacia));
        }

        /// <summary>
        /// A pre-visit save with all four scores at 60, averaged with the coordinator's 50, shows
        /// (60 + 50) / 2 = 55.00. The pre save also copies 60 into the post-visit scores. Setting
        /// only P to 90 after the visit gives (90 + 60 + 60 + 60) / 4 = 67.5, then (67.5 + 50) / 2
        /// = 58.75.
        /// </summary>
        [Fact]
        public void PuntuarSubCriterioAntesYDespuesDeLaVisita()
        {
            // The guide index links to the scoring form of the evaluator's sheet.
            Tiene("puntuarSubCriterio?GuiaPostulantePuntuacionID=" + d.hoja, d.c.Get("GuiaPostulantes/Index?InstitucionPostulanteID=" + d.ip));
            var pre = d.c.Get("GuiaPostulantes/puntuarSubCriterio?GuiaPostulantePuntuacionID=" + d.hoja + "&criterioID=" + d.crit + "&vista=PRE");
            var r = d.c.Post("GuiaPostulantePuntuacion/EditarGuiaPostulantePuntuacion", Formulario(pre, "PuntuacionP", "60", "PuntuacionD", "60", "PuntuacionC", "60", "PuntuacionA", "60", "Comentario", "Enfoque sistemático"));
            Assert.Equal("/GuiaPostulantes", r.RequestMessage.RequestUri.AbsolutePath);
            Tiene("Puntuación: 55.00", Texto(r));
            var post = d.c.Get("GuiaPostulantes/puntuarSubCriterio?GuiaPostulantePuntuacionID=" + d.hoja + "&criterioID=" + d.crit + "&vista=POST");
            r = d.c.Post("GuiaPostulantePuntuacion/EditarGuiaPostulantePuntuacion", Formulario(post, "PuntuacionPPostVisita", "90", "ComentarioPostVisita", "Confirmado en la visita"));
            Tiene("Después de la visita: 58.75", Texto(r));
            Assert.Equal(60m, Hoja("PuntuacionP"));
            Assert.Equal(90m, Hoja("PuntuacionPPostVisita"));
            Assert.Equal("Confirmado en la visita", Hoja("ComentarioPostVisita"));
        }

        /// <summary>
        /// An empty comment or a score of 101 is refused with a message and leaves the sheet
        /// unchanged. A valid pre-visit save copies the four scores and the comment into the
        /// post-visit columns.
        /// </summary>
        [Fact]
        public void ReglasDePuntuacion_ComentarioRequeridoRangoYCopiaPre()
        {
            var pagina = d.c.Get("GuiaPostulantes/puntuarSubCriterio?GuiaPostulantePuntuacionID=" + d.hoja + "&criterioID=" + d.crit + "&vista=PRE");
            var antes = Hoja("PuntuacionD");
            var r = Texto(d.c.Post("GuiaPostulantePuntuacion/EditarGuiaPostulantePuntuacion", Formulario(pagina, "PuntuacionD", "10", "Comentario", "")));
            Tiene("Campo Requerido", r);
            Tiene("Comentarios finales del subcriterio", r);
            r = Texto(d.c.Post("GuiaPostulantePuntuacion/EditarGuiaPostulantePuntuacion", Formulario(pagina, "PuntuacionD", "101", "Comentario", "Bien")));
            Tiene("Puntuación Incorrecta", r);
            // PuntuacionD still holds the value read before either refused post.
            Assert.Equal(antes, Hoja("PuntuacionD"));
            d.c.Post("GuiaPostulantePuntuacion/EditarGuiaPostulantePuntuacion", Formulario(pagina, "PuntuacionP", "0", "PuntuacionD", "20", "PuntuacionC", "30", "PuntuacionA", "100", "Comentario", "Revisado"));
            // Hoja returns boxed decimals and a string, compared item by item with the expected
            // list.
            Assert.Equal(new object[] { 0m, 20m, 30m, 100m, "Revisado" }, new[] { "PuntuacionPPostVisita", "PuntuacionDPostVisita", "PuntuacionCPostVisita", "PuntuacionAPostVisita", "ComentarioPostVisita" }.Select(Hoja));
        }

        /// <summary>
        /// The PPC index first offers only the pre score. Saving pre 60 with guiaPpcId 0 creates
        /// the example's PPC row, after which the post score is offered. Saving post 40 with that
        /// row's id updates the same row, leaving exactly one row with 60 and 40.
        /// </summary>
        [Fact]
        public void PuntuacionPpcPreYPostDelEjemplo()
        {
            // {0} picks the Pre or Post action, {1} the score and {2} the PPC row id, which is 0
            // while no row exists.
            var ruta = "GuiaPostulantesPPC/GuardarPuntuacionPPCPostulante{0}?puntuacionPre={1}&guiaPpcId={2}&ipId=" + d.ip + "&scId=" + d.sub + "&guiaPostulanteId=" + d.gp1 + "&criterioSelecionado=" + d.crit;
            var indice = d.c.Get("GuiaPostulantesPPC/Index?InstitucionPostulanteID=" + d.ip);
            Tiene("GuardarPuntuacionPPCPostulantePre", indice);
            Assert.DoesNotContain("GuardarPuntuacionPPCPostulantePost", indice);
            var r = d.c.GetAsync(string.Format(ruta, "Pre", 60, 0)).Result;
            Assert.Equal("/GuiaPostulantesPPC", r.RequestMessage.RequestUri.AbsolutePath);
            indice = Texto(r);
            Tiene("(pre: 60, post: 0)", indice);
            Tiene("GuardarPuntuacionPPCPostulantePost", indice);
            var id = Id("SELECT \"GuiaPostulantePuntuacionPPCID\" FROM dbo.\"GuiaPostulantePuntuacionPPCs\" WHERE \"GuiaPostulanteID\" = @p0", d.gp1);
            Tiene("(pre: 60, post: 40)", d.c.Get(string.Format(ruta, "Post", 40, id)));
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"GuiaPostulantePuntuacionPPCs\" WHERE \"GuiaPostulanteID\" = @p0 AND \"PuntuacionPostulantePre\" = 60 AND \"PuntuacionPostulantePost\" = 40", d.gp1));
        }

        /// <summary>
        /// An admin creates a guide row with an evidence upload for the second application, and the
        /// file goes into a folder named after that application. An .exe upload is rejected without
        /// changing the row, and a second upload with the same name is kept as another file.
        /// </summary>
        [Fact]
        public void CrearFilaDeLaGuiaYSubirEvidencia()
        {
            var a = Sitio.Cliente();
            a.Sesion("ADMIN");
            Tiene("name=\"Evidencias\"", a.Get("GuiaPostulantes/CrearGuiaPostulante"));
            var carpeta = Path.Combine(sitio, "Evidencias", d.nombre + " B");
            // A row with code 1.2 is inserted first, so the index check below shows rows ordered
            // by code, 1.1 before 1.2, not by insertion.
            Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantes\" (\"InstitucionPostulanteID\", \"PremioID\", \"GuiaID\", \"CriterioID\", \"CriterioCodigo\", \"SubCriterioID\", \"SubCriterioCodigo\", \"EjemploID\") VALUES (@p0, @p1, @p2, @p3, 'C1', 0, '1.2', 0)", d.ip2, d.premio, d.guia, d.crit);
            try
            {
                // GuiaPostulanteID 0 makes the post create a new row for ip2.
                var r = a.PostAsync("GuiaPostulantes/EditarGuiaPostulante", Multipart("evidencia.pdf", "GuiaPostulanteID", "0", "InstitucionPostulanteID", d.ip2.ToString(), "PremioID", d.premio.ToString(), "GuiaID", d.guia.ToString(),
                    "CriterioID", d.crit.ToString(), "CriterioCodigo", "C1", "SubCriterioID", d.sub.ToString(), "SubCriterioCodigo", "1.1", "EjemploID", d.ej1.ToString(), "EmeploCodigo", "a", "Ejemplo", "Ejemplo " + d.u)).Result;
                Assert.Equal("/GuiaPostulantes/GuiaInstitucion", r.RequestMessage.RequestUri.AbsolutePath);
                Tiene("Ejemplo " + d.u, Texto(r));
                Coincide("Subcriterio 1.1[\\s\\S]*Subcriterio 1.2", a.Get("GuiaPostulantes/Index?InstitucionPostulanteID=" + d.ip2));
                // The pattern allows any prefix before evidencia.pdf in the stored file name.
                Assert.Single(Directory.GetFiles(carpeta, "*evidencia.pdf"));
                var fila = Id("SELECT \"GuiaPostulanteID\" FROM dbo.\"GuiaPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0 AND \"Evidencia\" LIKE '%evidencia.pdf'", d.ip2);
                var edicion = a.Get("GuiaPostulantes/EditarGuiaPostulante/" + fila);
                // Rebuilds the edit form from the page and sends an .exe file with a changed
                // Ejemplo; the row must keep its old text.
                var invalido = Texto(a.PostAsync("GuiaPostulantes/EditarGuiaPostulante", Multipart("programa.exe", Formulario(edicion, "Ejemplo", "Cambio"))).Result);
                Tiene("no es valido", invalido);
                Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"GuiaPostulantes\" WHERE \"GuiaPostulanteID\" = @p0 AND \"Ejemplo\" = @p1", fila, "Ejemplo " + d.u));
                // A second evidence with the same name is kept beside the first.
                a.PostAsync("GuiaPostulantes/EditarGuiaPostulante", Multipart("evidencia.pdf", Formulario(edicion, "PremioID", d.premio.ToString(), "GuiaID", d.guia.ToString(), "EjemploID", d.ej1.ToString()))).Wait();
                Assert.Equal(2, Directory.GetFiles(carpeta, "*evidencia.pdf").Length);
            }
            finally
            {
                // Removes the upload folder even when an assertion fails.
                if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
            }
        }

        static MultipartFormDataContent Multipart(string archivo, params string[] campos)
        {
            // campos are name/value pairs sent as text parts; the file goes into a part named
            // Evidencias, with the given file name and a small fixed body.
            var contenido = new MultipartFormDataContent();
            for (int i = 0; i < campos.Length; i += 2) contenido.Add(new StringContent(campos[i + 1]), campos[i]);
            contenido.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("%PDF prueba")), "Evidencias", archivo);
            return contenido;
        }

        /// <summary>
        /// Summary of the application after FijarPuntuaciones: one column per evaluator, the 1.1
        /// row with the post-visit values 100 and 50, and the C1 row whose last cell is their mean,
        /// 75.
        /// </summary>
        [Fact]
        public void ResumenDePuntuacionDeLaMemoria()
        {
            FijarPuntuaciones();
            Tiene("Ver resumen", d.c.Get("GuiaPostulantePuntuacion/Index"));
            var resumen = d.c.Get("GuiaPostulantePuntuacion/Resumen/" + d.ip);
            Tiene(d.nombre, resumen);
            // The evaluator's column must come directly before the coordinator's.
            Coincide("<th>Evaluador " + d.u + "</th>\\s*<th>Ana Pérez</th>", resumen);
            Coincide("<td>1.1</td>\\s*<td>100</td>\\s*<td>50</td>", resumen);
            Coincide("<th>C1</th>(\\s*<td></td>){3}\\s*<td>75</td>", resumen);
        }
    }
}
