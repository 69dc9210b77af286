/*
 * Checks the evaluator-management pages against the database. Each test seeds rows with raw SQL
 * through Sitio.Escalar, then drives the pages with an ADMIN or EVALUADOR-EXTERNO client. It then
 * asserts on the returned HTML, the final redirect path, the rows left behind and the mail log.
 * All tests share one lazily built PNC edition, D, and the helpers Postulacion, Equipo, Asignar
 * and Evaluador attach their rows to its guide, sub-criteria and organism. Each test makes its own
 * applications, teams and users with random suffixes, so names stay distinct.
 */
using System;
using System.IO;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class EvaluadoresTests
    {
        // One PNC edition with a guide of three criteria (sub-criteria 1.1 and 1.2, 2.1, 3.1) and one organism, shared by the tests.
        class Datos
        {
            /// <summary>
            /// Ids of the rows Compartidos inserts once; Premio is the edition that every helper
            /// below attaches its rows to.
            /// </summary>
            public int Premio, Guia, PremioGuia, Organismo;
            /// <summary>
            /// Criterios[i] holds the criterion coded i+1; Sub holds the four sub-criteria s0 to
            /// s3, which Postulacion and the tests refer to by index.
            /// </summary>
            public int[] Criterios = new int[3], Sub = new int[4];
        }

        /// <summary>
        /// Runs on the first read of D and is then reused by every test in the class, so the
        /// edition, guide and organism are inserted once per run; LIMIT 1 makes the INSERT … SELECT
        /// take a single PNC award type even if several exist.
        /// </summary>
        static readonly Lazy<Datos> Compartidos = new Lazy<Datos>(() =>
        {
            var d = new Datos();
            d.Premio = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '2024', true, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' LIMIT 1 RETURNING \"PremioID\"", "Premio " + Nuevo());
            d.Guia = Id("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, true) RETURNING \"GuiaID\"", "Guía " + Nuevo());
            for (int i = 0; i < 3; i++)
                d.Criterios[i] = Id("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") VALUES (@p0, 'Criterio', true, @p1) RETURNING \"CriterioID\"", (i + 1).ToString(), d.Guia);
            // Maps each sub-criterion index to its criterion: s0 and s1 fall under criterion 1, s2
            // under 2 and s3 under 3.
            int[] criterioDe = { 0, 0, 1, 2 };
            for (int i = 0; i < 4; i++)
                d.Sub[i] = Id("INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"CriterioID\") VALUES (@p0, 'Subcriterio', true, @p1) RETURNING \"SubCriterioID\"", "s" + i, d.Criterios[criterioDe[i]]);
            d.PremioGuia = Id("INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Descripcion\", \"Estado\") VALUES (@p0, @p1, 'Guía', true) RETURNING \"PremioGuiaID\"", d.Premio, d.Guia);
            d.Organismo = Id("INSERT INTO dbo.\"Organismoes\" (\"Nombre\", \"FuncionarioID\") VALUES (@p0, 0) RETURNING \"OrganismoID\"", "Organismo " + Nuevo());
            return d;
        });

        /// <summary>
        /// Reading D forces the shared rows into the database, so any helper that uses it can
        /// safely be the first caller in a test.
        /// </summary>
        static Datos D { get { return Compartidos.Value; } }

        /// <summary>
        /// Eight hex characters of a new GUID, appended to names so that rows from different tests
        /// and runs can be told apart.
        /// </summary>
        static string Nuevo() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Runs a statement through Sitio.Escalar and converts its single returned value to int; it
        /// serves both the RETURNING ids and single-id SELECTs.
        /// </summary>
        static int Id(string sql, params object[] valores) { return Convert.ToInt32(Sitio.Escalar(sql, valores)); }

        /// <summary>
        /// Unboxes the scalar as long, which matches the bigint that count(*) yields in PostgreSQL;
        /// any other boxed type would throw InvalidCastException.
        /// </summary>
        static long Contar(string sql, params object[] valores) { return (long)Sitio.Escalar(sql, valores); }

        // An application of the edition whose guide holds the given sub-criteria (indexes into D.Sub); 1.1 has two examples.
        static int Postulacion(string nombre, params int[] subcriterios)
        {
            // The application starts in state POSTULANDO and points at the shared edition, its
            // guide link and the organism.
            var ip = Id("INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") VALUES (@p0, 'POSTULANDO', @p1, @p2, @p3) RETURNING \"InstitucionPostulanteID\"", nombre, D.Organismo, D.Premio, D.PremioGuia);
            // Each index adds one guide row per example, copying CriterioID from the sub-criterion
            // row; index 0 adds two. So Postulacion(n, 0, 1) writes three rows, and Postulacion(n)
            // writes none.
            foreach (var s in subcriterios)
                for (int ejemplos = s == 0 ? 2 : 1; ejemplos > 0; ejemplos--)
                    Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantes\" (\"InstitucionPostulanteID\", \"PremioID\", \"GuiaID\", \"CriterioID\", \"SubCriterioID\", \"EjemploID\") SELECT @p0, @p1, @p2, \"CriterioID\", \"SubCriterioID\", 0 FROM dbo.\"SubCriterios\" WHERE \"SubCriterioID\" = @p3", ip, D.Premio, D.Guia, D.Sub[s]);
            return ip;
        }

        static int Equipo(string nombre)
        {
            // A team of the shared edition; returns its EquipoID.
            return Id("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Descripcion\", \"Estado\", \"PremioID\") VALUES (@p0, 'Equipo de prueba', true, @p1) RETURNING \"EquipoID\"", nombre, D.Premio);
        }

        static int Asignar(int equipo, int ip)
        {
            // Links a team to an application as an active assignment, with creation and visit
            // times set to now, and returns the EquipoEvaluadorID.
            return Id("INSERT INTO dbo.\"EquipoEvaluadors\" (\"EquipoID\", \"PremioID\", \"InstitucionPostulanteID\", \"Descripcion\", \"Estado\", \"FechaHoraCreacion\", \"FechaHoraVisita\", \"AprobacionVisita\") VALUES (@p0, @p1, @p2, 'Equipo de prueba', true, now(), now(), '') RETURNING \"EquipoEvaluadorID\"", equipo, D.Premio, ip);
        }

        static int Evaluador(string usuarioId, int? equipo, int equipoEvaluador = 0)
        {
            // An active evaluator record for the shared edition, neither manager nor new. The cast
            // to object lets ?? choose DBNull.Value when equipo has no value, so EquipoID is
            // written as SQL NULL. equipoEvaluador defaults to 0.
            return Id("INSERT INTO dbo.\"EvaluadorPremios\" (\"UsuarioID\", \"PremioID\", \"EquipoID\", \"EquipoEvaluadorID\", \"IsActive\", \"IsManager\", \"IsNew\") VALUES (@p0, @p1, @p2, @p3, true, false, false) RETURNING \"EvaluadorPremioID\"", usuarioId, D.Premio, (object)equipo ?? DBNull.Value, equipoEvaluador);
        }

        /// <summary>
        /// Returns the mail log's full text, read anew on each call; the tests search it for lines
        /// of the form b'To: …' and b'Subject: …'.
        /// </summary>
        static string Correos() { return File.ReadAllText("/tmp/proyectocalidad-mail.log"); }

        /// <summary>
        /// Blocks on the response body and returns it as text.
        /// </summary>
        static string Texto(System.Net.Http.HttpResponseMessage r) { return r.Content.ReadAsStringAsync().Result; }

        /// <summary>
        /// Two registered aspirants. Accepting one with the EVALUADOR-EXTERNO role activates the
        /// user, clears the aspirant flag, adds a team-less evaluator record for the edition and
        /// mails an acceptance. Rejecting the other stores the reason in the user's Comentario and
        /// mails it.
        /// </summary>
        [Fact]
        public void AspirantesSeAceptanConRolYSeRechazanConMotivo()
        {
            string[] nombres = { "a" + Nuevo(), "a" + Nuevo() };
            foreach (var n in nombres)
                Sitio.Cliente().Enviar("Account/Register", "Account/Register", "UserName", n, "Email", n + "@localhost", "Nombre", "Aspirante " + n, "Apellido", "Prueba", "Password", "Clave-123");
            var aceptado = (string)Sitio.Escalar("SELECT \"Id\" FROM dbo.\"AspNetUsers\" WHERE \"UserName\" = @p0", nombres[0]);
            var rechazado = (string)Sitio.Escalar("SELECT \"Id\" FROM dbo.\"AspNetUsers\" WHERE \"UserName\" = @p0", nombres[1]);
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // The admin's aspirant list for the edition must show both registrations by their name
            // fields.
            var pagina = c.Get("Evaluador/Aspirantes?PremioID=" + D.Premio);
            Assert.Contains("Aspirante " + nombres[0], pagina);
            Assert.Contains("Aspirante " + nombres[1], pagina);

            var r = c.Post("Evaluador/AceptarEvaluador", "UsuarioID", aceptado, "PremioID", D.Premio.ToString(), "RolSeleccionado", "EVALUADOR-EXTERNO");
            Assert.Contains("Correo Enviado", Texto(r));
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"AspNetUsers\" u JOIN dbo.\"AspNetUserRoles\" r ON r.\"UserId\" = u.\"Id\" AND r.\"RoleId\" = 'EVALUADOR-EXTERNO' WHERE u.\"Id\" = @p0 AND u.\"IsActive\" AND NOT u.\"Aspirante\"", aceptado));
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EvaluadorPremios\" WHERE \"UsuarioID\" = @p0 AND \"PremioID\" = @p1 AND \"IsActive\" AND \"EquipoID\" IS NULL", aceptado, D.Premio));
            // The recipient line and the subject line must be consecutive in the log, so this also
            // proves the acceptance subject went to this user.
            Assert.Contains("b'To: " + nombres[0] + "@localhost'\nb'Subject: Solicitud Aceptada'", Correos());

            c.Post("Evaluador/RechazarAspirante", "userId", rechazado, "PremioID", D.Premio.ToString(), "motivo", "Falta experiencia " + nombres[1]);
            Assert.Equal("Falta experiencia " + nombres[1], Sitio.Escalar("SELECT \"Comentario\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", rechazado));
            Assert.Contains("Motivo: Falta experiencia " + nombres[1], Correos());
        }

        /// <summary>
        /// A team-less evaluator is listed as unassigned and joined to a team as coordinator
        /// through the edit form. The evaluator is then given a scoring sheet, removed from the
        /// team together with that sheet, and finally deactivated.
        /// </summary>
        [Fact]
        public void EvaluadorSinEquipoSeAsignaYSeQuitaConSusPuntuaciones()
        {
            var evaluador = Sitio.Cliente();
            var usuario = evaluador.Sesion("EVALUADOR-EXTERNO");
            var nombre = (string)Sitio.Escalar("SELECT \"Nombre\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", usuario);
            var equipo = Equipo("PNC Equipo " + Nuevo());
            var memoria = Postulacion("Memoria " + Nuevo(), 0);
            var asignacion = Asignar(equipo, memoria);
            // EquipoID is NULL, which is what puts the user in the unassigned list checked below.
            var ep = Evaluador(usuario, null);
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            Assert.Contains(nombre, c.Get("Evaluador/EvaluadoresSinAginacion/" + D.Premio));
            Assert.Contains("PNC Equipo", c.Get("Evaluador/EditarEvaluador?eID=" + ep));
            // A second assignment of the same team, to application 0, exists only while the edit
            // form is posted and is deleted right after.
            var sinMemoria = Asignar(equipo, 0);

            // IsManager true makes the evaluator the team's coordinator, which rolEvaluador later
            // shows as Coordinador.
            var r = c.Post("Evaluador/EditarEvaluador", "EvaluadorPremio.EvaluadorPremioID", ep.ToString(), "EvaluadorPremio.UsuarioID", usuario,
                "EvaluadorPremio.EquipoEvaluadorID", asignacion.ToString(), "EvaluadorPremio.IsActive", "True", "premioID", D.Premio.ToString(),
                "EvaluadorPremio.EquipoID", equipo.ToString(), "IsManager", "true");
            Sitio.Escalar("DELETE FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoEvaluadorID\" = @p0", sinMemoria);
            Assert.Equal("/Evaluador/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(nombre, Texto(r));
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EvaluadorPremios\" WHERE \"EvaluadorPremioID\" = @p0 AND \"EquipoID\" = @p1 AND \"IsManager\"", ep, equipo));
            Assert.Contains(nombre, c.Get("Evaluador/IndexPorEquipo/" + asignacion));
            Assert.Contains(nombre, c.Get("Evaluador/EquipoPostulaciones?equipoID=" + asignacion));
            Assert.Contains("Coordinador", c.Get("Evaluador/rolEvaluador/" + usuario));
            Assert.Contains(nombre, c.Get("Evaluador/EvaluadoresExternos"));
            Assert.Contains("/Evaluador/Index/" + D.Premio, c.Get("Evaluador/PremioEvaluador?UsuarioID=" + usuario));

            // With the team now set, generation writes one sheet for the evaluator on the
            // application. Its two guide rows share sub-criterion s0, so the count is 1, not 2.
            Assert.Equal("True", c.Get("Evaluador/GenerarGuiaPuntuacion?equipoID=" + equipo));
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"GuiaPostulantePuntuacions\" WHERE \"EvaluadorID\" = @p0 AND \"InstitucionPostulanteID\" = @p1", ep, memoria));
            // Removal takes the evaluator record and the assignment. It deletes that evaluator's
            // sheets on the application and clears the record's team.
            Assert.Equal("True", c.Get("Evaluador/RemoverDatosEvaluadorFromEquipoAndGuiaPostulante/" + ep + "?eeid=" + asignacion));
            Assert.Equal(0L, Contar("SELECT count(*) FROM dbo.\"GuiaPostulantePuntuacions\" WHERE \"EvaluadorID\" = @p0 AND \"InstitucionPostulanteID\" = @p1", ep, memoria));
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EvaluadorPremios\" WHERE \"EvaluadorPremioID\" = @p0 AND \"EquipoID\" IS NULL", ep));

            // CambiarEstado turns IsActive off and redirects to the edition's evaluator list.
            r = c.GetAsync("Evaluador/CambiarEstado/" + ep).Result;
            Assert.Equal("/Evaluador/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EvaluadorPremios\" WHERE \"EvaluadorPremioID\" = @p0 AND NOT \"IsActive\"", ep));
            Assert.Equal("True", Texto(c.Post("Evaluador/InactivarEvaluador/" + ep)));
        }

        /// <summary>
        /// Sheets are made per evaluator, sub-criterion and assigned application. completa covers
        /// four sub-criteria and parcial one, and the team has two evaluators, so 2 × (4 + 1) = 10
        /// sheets. The unassigned ajena gets none.
        /// </summary>
        [Fact]
        public void GenerarGuiaPuntuacionHaceUnaHojaPorEvaluadorSubcriterioYMemoria()
        {
            var equipo = Equipo("PNC Equipo " + Nuevo());
            var completa = Postulacion("Memoria " + Nuevo(), 0, 1, 2, 3);
            var parcial = Postulacion("Memoria " + Nuevo(), 0);
            var ajena = Postulacion("Memoria " + Nuevo(), 0, 1);
            Asignar(equipo, completa);
            Asignar(equipo, parcial);
            var c = Sitio.Cliente();
            var usuario = c.Sesion("EVALUADOR-EXTERNO");
            Evaluador(usuario, equipo);
            Evaluador(Sitio.Cliente().Sesion("EVALUADOR-EXTERNO"), equipo);

            // Called twice on purpose: the second call must add nothing, which the matching total
            // and distinct counts below confirm.
            Assert.Equal("True", c.Get("Evaluador/GenerarGuiaPuntuacion?equipoID=" + equipo));
            Assert.Equal("True", c.Get("Evaluador/GenerarGuiaPuntuacion?equipoID=" + equipo));
            // Shared tail of both queries: active sheets of the team whose four pre-visit scores
            // sum to zero, as freshly generated sheets are expected to.
            const string hojas = " FROM dbo.\"GuiaPostulantePuntuacions\" WHERE \"EquipoID\" = @p0 AND \"Estado\" AND \"PuntuacionP\" + \"PuntuacionD\" + \"PuntuacionC\" + \"PuntuacionA\" = 0";
            Assert.Equal(2 * (4 + 1L), Contar("SELECT count(*)" + hojas, equipo));
            // The distinct count of (evaluator, sub-criterion, application) equals the row count,
            // which proves no triple repeats, even for s0 with its two guide rows.
            Assert.Equal(2 * (4 + 1L), Contar("SELECT count(DISTINCT (\"EvaluadorID\", \"SubCriterioID\", \"InstitucionPostulanteID\"))" + hojas, equipo));
            Assert.Equal(0L, Contar("SELECT count(*) FROM dbo.\"GuiaPostulantePuntuacions\" WHERE \"InstitucionPostulanteID\" = @p0", ajena));
        }

        /// <summary>
        /// Assigning both applications removes them from the create page's choices. Leaving one out
        /// of the edit form deletes its assignment only while the application is not in
        /// DELIBERACIÓN. The team mail lists the remaining application, and an inactive assignment
        /// drops out of the index.
        /// </summary>
        [Fact]
        public void EquipoEvaluadorAsignaMemoriasYNotificaAlEquipo()
        {
            var nombreEquipo = "PNC Equipo " + Nuevo();
            var equipo = Equipo(nombreEquipo);
            string[] memorias = { "Memoria " + Nuevo(), "Memoria " + Nuevo() };
            int[] ips = { Postulacion(memorias[0]), Postulacion(memorias[1]) };
            var miembro = Sitio.Cliente().Sesion("EVALUADOR-EXTERNO");
            Evaluador(miembro, equipo);
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var crear = c.Get("EquipoEvaluador/CrearEquipoEvaluador/" + D.Premio);
            Assert.Contains(memorias[1], crear);
            Assert.Contains(nombreEquipo, crear);

            // ListaPostulantes is repeated, one pair per chosen application, just as checked boxes
            // are sent.
            var r = c.Post("EquipoEvaluador/EditarEquipoEvaluador", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[0].ToString(), "ListaPostulantes", ips[1].ToString());
            Assert.Equal("/EquipoEvaluador/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(memorias[1], Texto(r));
            // Once assigned, an application is no longer offered when creating another team
            // assignment.
            Assert.DoesNotContain(memorias[1], c.Get("EquipoEvaluador/CrearEquipoEvaluador/" + D.Premio));
            var editar = c.Get("EquipoEvaluador/EditarEquipoEvaluador/" + equipo + "?premioID=" + D.Premio);
            Assert.Contains("value=\"" + equipo + "\" selected", editar);
            Assert.Contains("value=\"" + ips[1] + "\" checked", editar);
            const string estado = "UPDATE dbo.\"InstitucionPostulantes\" SET \"Estado\" = @p1 WHERE \"InstitucionPostulanteID\" = @p0";
            // An application in DELIBERACIÓN keeps its assignment even when left out of the posted
            // list, so the count stays 2.
            Sitio.Escalar(estado, ips[1], "DELIBERACIÓN");
            c.Post("EquipoEvaluador/EditarEquipoEvaluador", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[0].ToString());
            Assert.Equal(2L, Contar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0", equipo));
            Sitio.Escalar(estado, ips[1], "POSTULANDO");
            c.Post("EquipoEvaluador/EditarEquipoEvaluador", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[0].ToString());
            // Back in POSTULANDO, the unchecked application's assignment is deleted, leaving one
            // row.
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0", equipo));

            Assert.Contains("\"success\":\"True\"", Texto(c.Post("EquipoEvaluador/EnviarNotificacionEvaluadoresPorEquipo/" + equipo)));
            var correo = Sitio.Escalar("SELECT \"Email\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", miembro);
            var log = Correos();
            // Only the text after the last mail to the member is searched, so an older mail cannot
            // satisfy the check, and the list must hold only memorias[0]. If the address is
            // absent, LastIndexOf gives -1 and Substring throws.
            Assert.Contains("b'<ul><li>" + memorias[0] + "</li></ul>'", log.Substring(log.LastIndexOf("b'To: " + correo + "'")));

            var asignacion = Id("SELECT \"EquipoEvaluadorID\" FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0", equipo);
            // Turns the only remaining assignment inactive; the team index then no longer lists
            // its application.
            r = c.GetAsync("EquipoEvaluador/CambiarEstado/" + asignacion).Result;
            Assert.Equal("/EquipoEvaluador/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            Assert.DoesNotContain(memorias[0], Texto(r));
            c.Post("EquipoEvaluador/EditarEquipoEvaluador", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[0].ToString());
            // After posting the same selection again, exactly one of the team's assignment rows is
            // active.
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0 AND \"Estado\"", equipo));
        }

        /// <summary>
        /// Consensus takes two calls per application: the first marks the visit approval COMPLETO,
        /// and the second also marks the visit form. Only then does an application whose criterion
        /// totals pass 250 move to DELIBERACIÓN. Reverting clears both marks, and an evaluator of
        /// another team is refused either step.
        /// </summary>
        [Fact]
        public void ConsensuarEnDosPasosPasaADeliberacionSoloSobre250()
        {
            var equipo = Equipo("PNC Equipo " + Nuevo());
            var alta = Postulacion("Memoria " + Nuevo());
            var baja = Postulacion("Memoria " + Nuevo());
            var c = Sitio.Cliente();
            var usuario = c.Sesion("EVALUADOR-EXTERNO");
            var ep = Evaluador(usuario, equipo);
            // Each criterion's total is the average of (P+D+C+A)/4 after the visit: 3 x 90 = 270 and 3 x 80 = 240.
            foreach (var (ip, nota) in new[] { (alta, 90), (baja, 80) })
            {
                // Each application gets its assignment and one sheet per sub-criterion for the
                // evaluator. Pre-visit scores are 0 and all four post-visit scores equal nota.
                Asignar(equipo, ip);
                foreach (var s in D.Sub)
                    Sitio.Escalar("INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"EquipoEvaluadorID\", \"EquipoID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", \"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"FechaHora\", \"Estado\") VALUES (@p0, @p1, @p2, 0, @p3, 0, 0, 0, 0, @p4, @p4, @p4, @p4, now(), true)", ip, s, ep, equipo, nota);
            }
            // Renders approval/form/state as one string, with a dash standing for a NULL mark, for
            // example COMPLETO/-/POSTULANDO after the first call.
            const string estado = "SELECT coalesce(e.\"AprobacionVisita\", '-') || '/' || coalesce(e.\"FormularioVisita\", '-') || '/' || i.\"Estado\" FROM dbo.\"EquipoEvaluadors\" e JOIN dbo.\"InstitucionPostulantes\" i ON i.\"InstitucionPostulanteID\" = e.\"InstitucionPostulanteID\" WHERE e.\"InstitucionPostulanteID\" = @p0";
            var consensuar = "EquipoEvaluador/Consensuar/{0}?premioID=" + D.Premio;
            var otro = Sitio.Cliente();
            // otro is an evaluator of a different team in the same edition, so it must get False
            // for alta.
            Evaluador(otro.Sesion("EVALUADOR-EXTERNO"), Equipo("PNC Equipo " + Nuevo()));
            Assert.Equal("False", otro.Get(string.Format(consensuar, alta)));

            Assert.Equal("True", c.Get(string.Format(consensuar, alta)));
            Assert.Equal("COMPLETO/-/POSTULANDO", Sitio.Escalar(estado, alta));
            Assert.Equal("True", c.Get(string.Format(consensuar, alta)));
            Assert.Equal("COMPLETO/COMPLETO/DELIBERACIÓN", Sitio.Escalar(estado, alta));
            // Both marks complete for baja, but its total stays under the threshold, so the state
            // remains POSTULANDO.
            c.Get(string.Format(consensuar, baja));
            c.Get(string.Format(consensuar, baja));
            Assert.Equal("COMPLETO/COMPLETO/POSTULANDO", Sitio.Escalar(estado, baja));

            // Reverting sets both marks back to NULL and the state to POSTULANDO.
            Assert.Equal("True", c.Get("EquipoEvaluador/RevertirConsensuar/" + baja + "?premioID=" + D.Premio));
            Assert.Equal("-/-/POSTULANDO", Sitio.Escalar(estado, baja));
            // A member of another team cannot revert alta, which keeps its marks and DELIBERACIÓN.
            Assert.Equal("False", otro.Get("EquipoEvaluador/RevertirConsensuar/" + alta + "?premioID=" + D.Premio));
            Assert.Equal("COMPLETO/COMPLETO/DELIBERACIÓN", Sitio.Escalar(estado, alta));
        }

        /// <summary>
        /// The applicant-team pages work on the same EquipoEvaluadors rows. Posting both
        /// applications and then only ips[1] leaves one row, for ips[1], and CambiarEstado turns
        /// that row's Estado off.
        /// </summary>
        [Fact]
        public void EquipoPostulanteAsignaYReasignaMemorias()
        {
            var equipo = Equipo("Equipo " + Nuevo());
            string[] memorias = { "Memoria " + Nuevo(), "Memoria " + Nuevo() };
            int[] ips = { Postulacion(memorias[0]), Postulacion(memorias[1]) };
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            Assert.Contains(memorias[0], c.Get("EquipoPostulante/CrearEquipoPostulante/" + D.Premio));

            var r = c.Post("EquipoPostulante/EditarEquipoPostulante", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[0].ToString(), "ListaPostulantes", ips[1].ToString());
            Assert.Equal("/EquipoPostulante/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            // The index shown after saving links to this team's edit page.
            Assert.Contains("/EquipoPostulante/EditarEquipoPostulante/" + equipo, Texto(r));
            Assert.Contains("value=\"" + ips[1] + "\" checked", c.Get("EquipoPostulante/EditarEquipoPostulante/" + equipo));
            c.Post("EquipoPostulante/EditarEquipoPostulante", "EquipoID", equipo.ToString(), "PremioID", D.Premio.ToString(), "ListaPostulantes", ips[1].ToString());
            var asignacion = Id("SELECT \"EquipoEvaluadorID\" FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0 AND \"InstitucionPostulanteID\" = @p1", equipo, ips[1]);
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoID\" = @p0", equipo));

            r = c.GetAsync("EquipoPostulante/CambiarEstado/" + asignacion).Result;
            Assert.Equal("/EquipoPostulante/Index/" + D.Premio, r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal(1L, Contar("SELECT count(*) FROM dbo.\"EquipoEvaluadors\" WHERE \"EquipoEvaluadorID\" = @p0 AND NOT \"Estado\"", asignacion));
        }

        /// <summary>
        /// The evaluator and assignment details fetched by page scripts are given only to a
        /// signed-in admin. An unknown assignment id sends the admin back to the evaluator edit
        /// page with a not-found message.
        /// </summary>
        [Fact]
        public void InformacionDeEvaluadorYDeAsignacionParaLosScripts()
        {
            var equipo = Equipo("PNC Equipo " + Nuevo());
            var asignacion = Asignar(equipo, Postulacion("Memoria " + Nuevo()));
            var usuario = Sitio.Cliente().Sesion("EVALUADOR-EXTERNO");
            var ep = Evaluador(usuario, equipo, asignacion);
            var anonimo = Sitio.Cliente();
            // The anonymous client's responses must carry neither the assignment id nor the
            // organism name.
            Assert.DoesNotContain("EquipoEvaluadorID", anonimo.Get("Evaluador/GetEvaluadorInfo/" + ep));
            var organismo = (string)Sitio.Escalar("SELECT \"Nombre\" FROM dbo.\"Organismoes\" WHERE \"OrganismoID\" = @p0", D.Organismo);
            Assert.DoesNotContain(organismo, Texto(anonimo.Post("EquipoEvaluador/GetEquipoEvaluadorInfo", "EquipoEvaluadorID", asignacion.ToString(), "evaluadorID", ep.ToString())));

            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // The backslash-quote pairs match a JSON document returned inside a JSON string, whose
            // inner quotes therefore arrive escaped.
            Assert.Contains("\\\"EquipoEvaluadorID\\\": " + asignacion, c.Get("Evaluador/GetEvaluadorInfo/" + ep));
            Assert.Contains(organismo, Texto(c.Post("EquipoEvaluador/GetEquipoEvaluadorInfo", "EquipoEvaluadorID", asignacion.ToString(), "evaluadorID", ep.ToString())));
            // EquipoEvaluadorID 0 matches no assignment, so the response lands on EditarEvaluador
            // with the message checked below.
            var r = c.Post("EquipoEvaluador/GetEquipoEvaluadorInfo", "EquipoEvaluadorID", "0", "evaluadorID", ep.ToString());
            Assert.Equal("/Evaluador/EditarEvaluador", r.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("No se pudo encontrar un EquipoEvaluador con el ID: 0", Texto(r));
        }
    }
}
