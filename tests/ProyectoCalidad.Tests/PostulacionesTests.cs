/*
 * Integration tests that drive the web application through a Sitio client logged in per role, and
 * check both the returned pages and the rows read back with Sitio.Escalar. All tests share one
 * lazily created PNC edition. Postulacion adds an application in a chosen state bound to that
 * edition, Puntuar scores it over the guide's three sub-criteria, and Estado reads its state and
 * comment back. Each test takes a fresh random name from Nombre, so lookups by name or e-mail find
 * only its own rows even though the edition and database are shared.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class PostulacionesTests
    {
        // One PNC edition with its guide of three criteria (one sub-criterion each), shared by the tests of this file.
        static readonly Lazy<int[]> premio = new Lazy<int[]>(() =>
        {
            var n = "Premio " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The edition gets a row only if a TipoPremios row with Siglas 'PNC' exists, since the
            // insert takes its type from there.
            var premioId = (int)Sitio.Escalar("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '1', true, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"", n);
            var guia = (int)Sitio.Escalar("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, true) RETURNING \"GuiaID\"", n);
            var premioGuia = (int)Sitio.Escalar("INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Estado\") VALUES (@p0, @p1, true) RETURNING \"PremioGuiaID\"", premioId, guia);
            // Each pass adds criterion C1, C2 or C3 and, in the same statement, its sub-criterion
            // C1.1, C2.1 or C3.1 through the id the CTE returns.
            for (int i = 1; i <= 3; i++)
                Sitio.Escalar("WITH c AS (INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Estado\", \"GuiaID\") VALUES (@p0, true, @p1) RETURNING \"CriterioID\") "
                    + "INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Estado\", \"CriterioID\") SELECT @p0 || '.1', true, \"CriterioID\" FROM c", "C" + i, guia);
            return new[] { premioId, premioGuia, guia };
        });
        static int PremioID => premio.Value[0];

        // An application of a new organism (sector "Interno", e-mail <nombre>@localhost); returns its id.
        static int Postulacion(string nombre, string estado)
        {
            // Organism and application are inserted in one statement, so the new OrganismoID
            // becomes InstitucionID. The same name fills both the institution name and the e-mail,
            // which the approval test later looks for in the mail log.
            return (int)Sitio.Escalar("WITH o AS (INSERT INTO dbo.\"Organismoes\" (\"Nombre\", \"Sector\", \"Email\", \"FuncionarioID\") VALUES (@p0, 'Interno', @p0 || '@localhost', 0) RETURNING \"OrganismoID\") "
                + "INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\", \"Email\") "
                + "SELECT @p0, @p1, \"OrganismoID\", @p2, @p3, @p0 || '@localhost' FROM o RETURNING \"InstitucionPostulanteID\"", nombre, estado, PremioID, premio.Value[1]);
        }

        // One evaluator score per sub-criterion, all its P/D/C/A values equal to v: the application total is 3 * v.
        static void Puntuar(int ip, decimal v)
        {
            // Inserts one row per sub-criterion of the shared guide, which makes three rows. The
            // pre- and post-visit columns both get v, and the evaluator id is fixed at 1.
            Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"EquipoEvaluadorID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", "
                + "\"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"FechaHora\", \"Estado\") "
                + "SELECT @p0, s.\"SubCriterioID\", 1, 0, @p1, @p1, @p1, @p1, @p1, @p1, @p1, @p1, now(), true FROM dbo.\"SubCriterios\" s JOIN dbo.\"Criterios\" c ON c.\"CriterioID\" = s.\"CriterioID\" WHERE c.\"GuiaID\" = @p2",
                ip, v, premio.Value[2]);
        }

        /// <summary>
        /// Ten hex characters of a new GUID keep names unique across tests and runs.
        /// </summary>
        static string Nombre() => "ip" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Joins state and comment with '|', mapping a null comment to empty, so one assertion
        /// checks both, e.g. 'POSTULANDO|' or 'RECHAZADA|Falta la carta'.
        /// </summary>
        static string Estado(int ip) => (string)Sitio.Escalar("SELECT \"Estado\" || '|' || coalesce(\"Comentario\", '') FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0", ip);

        /// <summary>
        /// Posts a multipart form with the application id and a file named informe.pdf under the
        /// given field. The content is the ASCII bytes of the text, so downloads can be compared to
        /// it as strings. The response is returned without being checked.
        /// </summary>
        static HttpResponseMessage Subir(HttpClient c, string accion, string campo, int ip, string contenido)
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(ip.ToString()), "InstitucionPostulanteID");
            form.Add(new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes(contenido)), campo, "informe.pdf");
            return c.PostAsync("InstitucionPostulante/" + accion, form).Result;
        }

        [Fact]
        public void EvaluadorLlegaDesdeInicioASusPostulacionesConLaPuntuacionTotal()
        {
            var c = Sitio.Cliente();
            // Sesion returns the logged-in user's id, which the inserts below tie to the edition.
            var uid = c.Sesion("EVALUADOR-INTERNO");
            var nombre = Nombre();
            var ip = Postulacion(nombre, "POSTULANDO");
            Puntuar(ip, 70m);
            var equipo = (int)Sitio.Escalar("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Estado\", \"PremioID\") VALUES (@p0, true, @p1) RETURNING \"EquipoID\"", nombre, PremioID);
            // Links the evaluator to the edition and team, and the next insert links the team to
            // the application. The home page is expected to reach the application through both
            // links.
            Sitio.Escalar("INSERT INTO dbo.\"EvaluadorPremios\" (\"UsuarioID\", \"PremioID\", \"EquipoID\", \"EquipoEvaluadorID\", \"IsActive\", \"IsManager\", \"IsNew\") VALUES (@p0, @p1, @p2, 0, true, false, false)", uid, PremioID, equipo);
            Sitio.Escalar("INSERT INTO dbo.\"EquipoEvaluadors\" (\"EquipoID\", \"PremioID\", \"InstitucionPostulanteID\", \"Estado\", \"FechaHoraCreacion\", \"FechaHoraVisita\") VALUES (@p0, @p1, @p2, true, now(), now())", equipo, PremioID, ip);
            var pagina = c.Get("Home/Index?PremioID=" + PremioID);
            Assert.Contains(nombre, pagina);
            // Three sub-criteria scored 70 give 3 × 70 = 210, shown with two decimals.
            Assert.Contains("210.00", pagina);
            var externo = Sitio.Cliente();
            // A second client with its own session. This user gets no EvaluadorPremios row here,
            // so the page reports no assigned team.
            var sinPremio = externo.Sesion("EVALUADOR-EXTERNO");
            Assert.Contains("no tiene un equipo evaluador asignado", externo.Get("InstitucionPostulante/IndexPIMP?userID=" + sinPremio));
        }

        [Fact]
        public void SoloLasPostulacionesConMasDe250PuntosLleganAlJurado()
        {
            var c = Sitio.Cliente();
            var uid = c.Sesion("JURADO");
            // Registers the session user as a jury member of the shared edition.
            Sitio.Escalar("INSERT INTO dbo.\"Juradoes\" (\"PremioID\", \"Estado\", \"UsuarioId\") VALUES (@p0, true, @p1)", PremioID, uid);
            string arriba = Nombre(), abajo = Nombre();
            // A score of 84 gives 3 × 84 = 252 and 83 gives 249, so the two applications sit on
            // either side of the 250 threshold in the test name.
            Puntuar(Postulacion(arriba, "DELIBERACIÓN"), 84m);
            Puntuar(Postulacion(abajo, "DELIBERACIÓN"), 83m);
            var pagina = c.Get("InstitucionPostulante/Index?siglas=PNC&PremioID=" + PremioID + "&userID=" + uid);
            Assert.Contains("Postulaciones en deliberación", pagina);
            Assert.Contains(arriba, pagina);
            Assert.DoesNotContain(abajo, pagina);
        }

        [Fact]
        public void AprobarPostulacionDesdeElPerfilEnviaElCorreo()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var nombre = Nombre();
            var ip = Postulacion(nombre, "PENDIENTE-VALIDACION");
            Assert.Contains("PENDIENTE-VALIDACION", c.Get("InstitucionPostulante/Perfil?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID));
            var pagina = c.Get("InstitucionPostulante/AprobarPostulante?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID);
            Assert.Contains("ACEPTADA", pagina);
            // Polls the mail log up to 20 times, 250 ms apart (about five seconds), for a
            // recipient line with the application's e-mail. ReadAllText throws if the file does
            // not exist.
            for (int i = 0; i < 20 && !File.ReadAllText("/tmp/proyectocalidad-mail.log").Contains("To: " + nombre + "@localhost"); i++)
                Thread.Sleep(250);
            // Re-reads the log so that a timeout fails with the expected text shown in the
            // message.
            Assert.Contains("To: " + nombre + "@localhost", File.ReadAllText("/tmp/proyectocalidad-mail.log"));
        }

        [Fact]
        public void CadaAccionDelFlujoPoneSuEstadoYLosRechazosGuardanElMotivo()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var ip = Postulacion(Nombre(), "ACEPTADA");
            var perfil = "InstitucionPostulante/Perfil?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID;
            // Accepting the memoria moves ACEPTADA to POSTULANDO and leaves the comment empty.
            c.Get("InstitucionPostulante/AceptarMemoria?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID);
            Assert.Equal("POSTULANDO|", Estado(ip));
            // A plain GET of CambiarEstado leaves the state as it was. The same action sent
            // through Enviar, which also takes the profile page, changes it.
            c.Get("InstitucionPostulante/CambiarEstado?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID + "&estado=CERRADO");
            Assert.Equal("POSTULANDO|", Estado(ip));
            c.Enviar(perfil, "InstitucionPostulante/CambiarEstado", "InstitucionPostulanteID", ip.ToString(), "premioID", PremioID.ToString(), "estado", "DELIBERACIÓN");
            Assert.Equal("DELIBERACIÓN|", Estado(ip));
            // Each rejection stores its motive in Comentario, and the second one replaces both the
            // state and the comment of the first.
            c.Enviar(perfil, "InstitucionPostulante/RechazarMemoria", "InstitucionPostulanteID", ip.ToString(), "premioID", PremioID.ToString(), "motivo", "Memoria incompleta");
            Assert.Equal("MEMORIA-RECHAZADA|Memoria incompleta", Estado(ip));
            c.Enviar(perfil, "InstitucionPostulante/RechazarPostulante", "InstitucionPostulanteID", ip.ToString(), "premioID", PremioID.ToString(), "motivo", "Falta la carta");
            Assert.Equal("RECHAZADA|Falta la carta", Estado(ip));
            Assert.Contains("Motivo: Falta la carta", c.Get(perfil));
        }

        [Fact]
        public void CargarYVerHistoricoEInformesDeRetorno()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var ip = Postulacion(Nombre(), "POSTULANDO");
            var consulta = "?InstitucionPostulanteID=" + ip + "&premioID=" + PremioID;
            Subir(c, "CargarHistorico", "historico", ip, "%PDF historico");
            Subir(c, "GuardarInformeRetorno", "InformeRetorno", ip, "%PDF informe");
            Subir(c, "GuardarInformeRetornoFinal", "InformeRetorno", ip, "%PDF final");
            // Each file reads back exactly from its own action, so the three uploads do not
            // overwrite one another.
            Assert.Equal("%PDF historico", c.Get("InstitucionPostulante/VerHistorico" + consulta));
            Assert.Equal("%PDF informe", c.Get("InstitucionPostulante/DescargarInformeRetorno" + consulta));
            Assert.Equal("%PDF final", c.Get("InstitucionPostulante/VerinformeRetornoFinal" + consulta));
            // int.MaxValue serves as an id with no application, which yields the 'No existe' page.
            Assert.Contains("<h2>No existe</h2>", c.Get("InstitucionPostulante/VerCompromisoPostulacion?InstitucionPostulanteID=" + int.MaxValue));
        }

        [Fact]
        public void CrearYEditarPostulacion()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            string nombre = Nombre(), nuevo = Nombre();
            Assert.Contains("name=\"PremioGuiaID\"", c.Get("InstitucionPostulante/CrearPostulante"));
            // Alternating field names and values. Index 1 is the id, where 0 creates a row, and
            // index 3 is the name; both are rewritten below for the edit.
            var campos = new[] { "InstitucionPostulanteID", "0", "InstitucionNombre", nombre, "InstitucionID", "0", "PremioID", PremioID.ToString(), "PremioGuiaID", premio.Value[1].ToString(), "Estado", "PENDIENTE-VALIDACION" };
            Assert.Contains(nombre, c.Post("InstitucionPostulante/EditarPostulante", campos).Content.ReadAsStringAsync().Result);
            // The random name identifies the new row, whose id the create response does not give.
            var ip = (int)Sitio.Escalar("SELECT \"InstitucionPostulanteID\" FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionNombre\" = @p0", nombre);
            Assert.Contains(nombre, c.Get("InstitucionPostulante/EditarInstitucionPostulante?postulanteID=" + ip));
            // Reusing the array with the real id turns the second post into an edit of the same
            // row.
            campos[1] = ip.ToString();
            campos[3] = nuevo;
            c.Post("InstitucionPostulante/EditarPostulante", campos);
            Assert.Equal(nuevo, Sitio.Escalar("SELECT \"InstitucionNombre\" FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0", ip));
        }

        [Fact]
        public void AsignarYRemoverEquipoEvaluador()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var nombre = Nombre();
            var ip = Postulacion(nombre, "POSTULANDO");
            var equipo = (int)Sitio.Escalar("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Estado\", \"PremioID\") VALUES (@p0, true, @p1) RETURNING \"EquipoID\"", nombre, PremioID);
            // The team belongs to the shared edition, so it is listed as a candidate for the
            // application.
            Assert.Contains(nombre, c.Get("InstitucionPostulante/ListaEquiposEvaluadores?institucionPostulanteID=" + ip));
            c.Post("InstitucionPostulante/AsignarEquipoEvaluador", "InstitucionPostulanteID", ip.ToString(), "EquipoID", equipo.ToString());
            // Reads the id of the active assignment row the post created.
            var ee = (int)Sitio.Escalar("SELECT \"EquipoEvaluadorID\" FROM dbo.\"EquipoEvaluadors\" WHERE \"InstitucionPostulanteID\" = @p0 AND \"EquipoID\" = @p1 AND \"Estado\"", ip, equipo);
            Assert.Equal("True", c.Get("InstitucionPostulante/RemoverDatosMemoriaFromEquipoAndEvaluador/" + ip + "?eeid=" + ee));
            // Counts rows for that id that are still active or still tied to a team. Zero means
            // the row is gone, or has Estado false and no EquipoID.
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoEvaluadorID\" = @p0 AND (\"Estado\" OR \"EquipoID\" IS NOT NULL)", ee));
            // The edition's team page must not contain an edit link that lacks an id.
            Assert.DoesNotContain("/EquipoPostulante/EditarEquipoPostulante\"", c.Get("EquipoPostulante/Index/" + PremioID));
        }

        [Fact]
        public void GetInstitucionInfoDevuelveLaPostulacionEnJson()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var nombre = Nombre();
            var ip = Postulacion(nombre, "POSTULANDO");
            // The action returns JSON whose value is itself a JSON string, so it is deserialized
            // to a string first and then parsed as an object.
            var json = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(c.Get("InstitucionPostulante/GetInstitucionInfo/" + ip));
            Assert.Equal(nombre, (string)Newtonsoft.Json.Linq.JObject.Parse(json)["InstitucionNombre"]);
        }
    }
}
