/*
 * Checks the score reports against one fixed data set that Reporte builds for each test. The
 * reports cover totals per memoria, per evaluator and per criterion, what each role may see, and
 * the jury and filter pages. Reporte signs the client in with the requested role and seeds a whole
 * award edition in a single SQL statement. It hands back the ids plus the unique name and siglas
 * the assertions look for. Pages are read through Pagina, which strips whitespace between tags so
 * expected fragments can be written as adjacent cells, while Veces counts how often a fragment
 * occurs.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class ReportesTests
    {
        // An open edition of a new award type (siglas unique), criteria 1-3 with one sub-criterion each, both memorias in deliberation:
        // A: Juan Perez (10) 90, 80, 100 and Maria Gomez (20) 70, 100, 90 -> criteria 80, 90, 95, total 265; B: Juan Perez 50, 50, 50 -> 150.
        // B is assigned to the signed-in user as juror; a team evaluates A; one history row. Returns premio, A, B, historia, name, siglas.
        static Tuple<int[], string, string> Reporte(HttpClient c, string rol)
        {
            var usuario = c.Sesion(rol);
            var nombre = "Reporte " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var siglas = "R" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Each data-modifying CTE feeds the next through RETURNING, so the whole edition is
            // made in one statement; the final SELECT yields "premio,A,B,historia,counts".
            var ids = ((string)Sitio.Escalar(
                "WITH t AS (INSERT INTO dbo.\"TipoPremios\" (\"Descripcion\", \"Siglas\", \"Estado\") VALUES (@p0, @p1, true) RETURNING \"TipoPremioID\"), "
                + "p AS (INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT 'Edicion ' || @p0, '2024', true, \"TipoPremioID\" FROM t RETURNING \"PremioID\"), "
                + "g AS (INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, false) RETURNING \"GuiaID\"), "
                + "c AS (INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Estado\", \"GuiaID\") SELECT v, true, \"GuiaID\" FROM g, (VALUES ('1'), ('2'), ('3')) x(v) RETURNING \"CriterioID\", \"Codigo\"), "
                + "s AS (INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Estado\", \"CriterioID\") SELECT \"Codigo\" || '.1', true, \"CriterioID\" FROM c RETURNING \"SubCriterioID\", \"Codigo\"), "
                + "pg AS (INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Estado\") SELECT \"PremioID\", \"GuiaID\", true FROM p, g RETURNING \"PremioGuiaID\", \"PremioID\"), "
                + "i AS (INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") SELECT @p0 || n, 'DELIBERACION', 0, \"PremioID\", \"PremioGuiaID\" FROM pg, (VALUES (' A'), (' B')) x(n) RETURNING \"InstitucionPostulanteID\", \"InstitucionNombre\"), "
                + "x AS (INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"NombreEvaluador\", \"EquipoEvaluadorID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", "
                + "\"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"FechaHora\", \"Estado\") "
                + "SELECT \"InstitucionPostulanteID\", \"SubCriterioID\", e, nom, 0, v, v, v, v, v, v, v, v, now(), true FROM i JOIN s ON true JOIN (VALUES "
                + "(' A', '1.1', 10, 'Juan Perez', 90), (' A', '2.1', 10, 'Juan Perez', 80), (' A', '3.1', 10, 'Juan Perez', 100), (' A', '1.1', 20, 'Maria Gomez', 70), (' A', '2.1', 20, 'Maria Gomez', 100), "
                + "(' A', '3.1', 20, 'Maria Gomez', 90), (' B', '1.1', 10, 'Juan Perez', 50), (' B', '2.1', 10, 'Juan Perez', 50), (' B', '3.1', 10, 'Juan Perez', 50)) v(n, sc, e, nom, v) "
                + "ON \"InstitucionNombre\" = @p0 || n AND sc = \"Codigo\" RETURNING 1), "
                + "j AS (INSERT INTO dbo.\"Juradoes\" (\"PremioID\", \"Estado\", \"Presidente\", \"UsuarioId\") SELECT \"PremioID\", true, false, @p2 FROM p RETURNING \"JuradoID\", \"PremioID\"), "
                + "ji AS (INSERT INTO dbo.\"JuradoInstitucions\" (\"JuradoID\", \"InstitucionPostulanteID\", \"PremioID\", \"Estado\", \"FechaModificacion\") SELECT \"JuradoID\", \"InstitucionPostulanteID\", j.\"PremioID\", true, now() FROM j, i WHERE \"InstitucionNombre\" = @p0 || ' B' RETURNING 1), "
                + "q AS (INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Estado\", \"PremioID\") SELECT 'Equipo ' || @p0, true, \"PremioID\" FROM p RETURNING \"EquipoID\", \"PremioID\"), "
                + "ee AS (INSERT INTO dbo.\"EquipoEvaluadors\" (\"EquipoID\", \"PremioID\", \"InstitucionPostulanteID\", \"Estado\", \"FechaHoraCreacion\", \"FechaHoraVisita\") SELECT \"EquipoID\", q.\"PremioID\", \"InstitucionPostulanteID\", true, now(), now() FROM q, i WHERE \"InstitucionNombre\" = @p0 || ' A' RETURNING 1), "
                + "h AS (INSERT INTO dbo.\"HistoriaPremios\" (\"PremioID\") SELECT \"PremioID\" FROM p RETURNING \"HistoriaPremioID\") "
                + "SELECT (SELECT \"PremioID\" FROM p) || ',' || (SELECT string_agg(\"InstitucionPostulanteID\"::text, ',' ORDER BY \"InstitucionNombre\") FROM i) || ',' || (SELECT \"HistoriaPremioID\" FROM h) "
                + "|| ',' || (SELECT count(*) FROM x) || (SELECT count(*) FROM ji) || (SELECT count(*) FROM ee)", nombre, siglas, usuario)).Split(',');
            // Guards the seeding: a join matching fewer rows than planned would change this field.
            Assert.Equal("911", ids[4]);
            // Returns the premio, A, B and historia ids, then the name and the siglas.
            return Tuple.Create(new[] { int.Parse(ids[0]), int.Parse(ids[1]), int.Parse(ids[2]), int.Parse(ids[3]) }, nombre, siglas);
        }

        static string Pagina(HttpClient c, string ruta, params string[] campos)
        {
            // With fields the page is POSTed (no token); without them it is fetched with GET.
            var html = campos.Length == 0 ? c.Get(ruta) : c.Post(ruta, campos).Content.ReadAsStringAsync().Result;
            // For example "</td>\n    <td>" becomes "</td><td>", so fragments match whatever the
            // view's indentation.
            return Regex.Replace(html, @">\s+<", "><");
        }

        static int Veces(string pagina, string texto)
        {
            // Escaping makes the text match literally; counted matches do not overlap.
            return Regex.Matches(pagina, Regex.Escape(texto)).Count;
        }

        [Fact]
        public void ReportesDePuntuacion()
        {
            var c = Sitio.Cliente();
            // Signs in as JURADO, so B is this user's assignment and A is not.
            var r = Reporte(c, "JURADO");
            int premio = r.Item1[0], a = r.Item1[1];
            var total = Pagina(c, "Reportes/PuntuacionTotal?premioID=" + premio);
            // Totals show two decimals: A is 80 + 90 + 95 = 265.00, B is 150.00.
            Assert.Contains(r.Item2 + " A</td><td>265.00</td>", total);
            Assert.Contains(r.Item2 + " B</td><td>150.00</td>", total);
            var evaluador = Pagina(c, "Reportes/PuntuacionPorEvaluador?premioID=" + premio + "&institucionId=" + a);
            // There is one column per evaluator of A; criterion 1's row holds their 90 and 70,
            // then the average 80.
            Assert.Contains("<th>JP</th><th>MG</th>", evaluador);
            Assert.Contains("<td>1</td><td>90.00</td><td>70.00</td><td>80.00</td>", evaluador);
            Assert.Contains("<th>265.00</th>", evaluador);
            var delJurado = Pagina(c, "Reportes/PuntuacionTotalPorInstitucion?premioID=" + premio);
            // Two <tr> here against three for the admin below: the juror's table lists B, the
            // assigned memoria, but not A.
            Assert.Equal(2, Veces(delJurado, "<tr>"));
            // This report shows totals without decimals.
            Assert.Contains(r.Item2 + " B</td><td>DELIBERACION</td><td>150</td>", delJurado);
            // ADMIN: only this edition's memorias, criteria floored: 80 + 90 + 95; each memoria listed once
            var admin = Sitio.Cliente();
            var adminId = admin.Sesion("ADMIN");
            var porInstitucion = Pagina(admin, "Reportes/PuntuacionTotalPorInstitucion?premioID=" + premio);
            Assert.Equal(3, Veces(porInstitucion, "<tr>"));
            Assert.Contains(r.Item2 + " A</td><td>DELIBERACION</td><td>265</td>", porInstitucion);
            // The admin asks for the selection of its own user id; A must appear exactly once,
            // with its 265.00 total.
            var seleccion = Pagina(admin, "Reportes/SeleccionInstitucion?PremioID=" + premio + "&userID=" + adminId);
            Assert.Equal(1, Veces(seleccion, r.Item2 + " A"));
            Assert.Contains("<td>265.00</td>", seleccion);
            // another user's assignments are not shown; an evaluator of no team of this edition and a memoria with no scores still get their pages
            var jurado = (string)Sitio.Escalar("SELECT \"UsuarioId\" FROM dbo.\"Juradoes\" WHERE \"PremioID\" = @p0", premio);
            // Asking for the juror's user id while signed in as admin must answer 403.
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, admin.GetAsync("Reportes/SeleccionInstitucion?PremioID=" + premio + "&userID=" + jurado).Result.StatusCode);
            var evaluadorSinEquipo = Sitio.Cliente();
            evaluadorSinEquipo.Sesion("EVALUADOR-INTERNO");
            Assert.Contains(r.Item2 + " A</td><td>DELIBERACION</td><td>265</td>", Pagina(evaluadorSinEquipo, "Reportes/PuntuacionTotalPorInstitucion?premioID=" + premio));
            // C reuses the edition's PremioGuia but has no score rows; its per-evaluator page must
            // still render the heading.
            var sinPuntuar = (int)Sitio.Escalar("INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") SELECT @p0, 'DELIBERACION', 0, @p1, \"PremioGuiaID\" FROM dbo.\"PremioGuias\" WHERE \"PremioID\" = @p1 RETURNING \"InstitucionPostulanteID\"", r.Item2 + " C", premio);
            Assert.Contains("<h2>Puntuación por evaluador: " + r.Item2 + " C</h2>", Pagina(admin, "Reportes/PuntuacionPorEvaluador?premioID=" + premio + "&institucionId=" + sinPuntuar));
        }

        [Fact]
        public void ReportesDelJurado()
        {
            var c = Sitio.Cliente();
            // Signs in as ADMIN, whom Reporte also makes the juror of B.
            var r = Reporte(c, "ADMIN");
            var unidades = Pagina(c, "Reportes/UnidadesAsignadas?siglas=" + r.Item3);
            Assert.Contains("<h2>Memorias asignadas</h2>", unidades);
            // Everything after the first "sin asignar" is the unassigned part: A, which has no
            // juror, must be there, and B only before it.
            var sinAsignar = unidades.Substring(unidades.IndexOf("sin asignar"));
            Assert.Contains(r.Item2 + " A", sinAsignar);
            Assert.DoesNotContain(r.Item2 + " B", sinAsignar);
            Assert.Contains(r.Item2 + " B", unidades);
            var general = Pagina(c, "Reportes/GeneralPNC?siglas=" + r.Item3);
            // The shared name appears once, so GeneralPNC lists B, the memoria with a juror, and
            // not A.
            Assert.Equal(1, Veces(general, r.Item2));
            Assert.Contains(r.Item2 + " B</td><td>150</td>", general);
        }

        [Fact]
        public void ReportesFiltrados()
        {
            var c = Sitio.Cliente();
            var r = Reporte(c, "ADMIN");
            var premio = r.Item1[0].ToString();
            Assert.Contains("<option value=\"" + premio + "\">Edicion " + r.Item2 + "</option>", Pagina(c, "Reportes/FiltraInstitucion"));
            var instituciones = Pagina(c, "Reportes/ConsultaInstitucion", "premioID", premio);
            Assert.Contains(r.Item2 + " A</td><td>Edicion " + r.Item2, instituciones);
            Assert.Contains(r.Item2 + " B</td>", instituciones);
            // categoriaID 0 is sent with the edition id; the team's row shows the id of A, the
            // memoria it evaluates.
            var evaluadores = Pagina(c, "Reportes/Evaluadores", "premioID", premio, "categoriaID", "0");
            Assert.Contains("<td>Equipo " + r.Item2 + "</td><td>" + r.Item1[1] + "</td>", evaluadores);
            Assert.Contains("name=\"categoriaID\"", Pagina(c, "Reportes/FiltraGalardones"));
            var galardones = Pagina(c, "Reportes/Galardones", "premioID", premio, "categoriaID", "0");
            // The historia row's id is listed beside the edition's description.
            Assert.Contains("<td>" + r.Item1[3] + "</td><td>Edicion " + r.Item2 + "</td>", galardones);
        }
    }
}
