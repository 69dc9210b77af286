/*
 * Integration tests of the admin pages for editions, guides, criteria, sub-criteria, examples and
 * the calendar. Each test logs in as ADMIN, seeds the rows it needs with Sitio.Escalar, drives the
 * pages through the client and checks the database. Names end in eight random hex characters, so
 * searches and lookups by description match only the test's own rows. Several tests show that a
 * plain GET of a state-changing action has no effect while the same action sent through Enviar
 * does. Others show that a search spread over two pages keeps its term in the page links.
 */
using System;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class PremiosGuiasTests
    {
        /// <summary>
        /// The prefix, a space and eight hex characters of a new GUID; the space shows up as %20 in
        /// the calendar's page link.
        /// </summary>
        static string Nombre(string prefijo) { return prefijo + " " + Guid.NewGuid().ToString("N").Substring(0, 8); }

        static int Guia(string nombre)
        {
            return (int)Sitio.Escalar("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, true) RETURNING \"GuiaID\"", nombre);
        }

        /// <summary>
        /// An edition of type 1 and version '2030' whose Estado is the given flag, with a unique
        /// description.
        /// </summary>
        static int Premio(bool abierto)
        {
            return (int)Sitio.Escalar("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") VALUES (@p0, '2030', @p1, 1) RETURNING \"PremioID\"", Nombre("Premio"), abierto);
        }

        /// <summary>
        /// Reads the response body synchronously.
        /// </summary>
        static string Texto(System.Net.Http.HttpResponseMessage r) { return r.Content.ReadAsStringAsync().Result; }

        [Fact]
        public void CrearEdicionConGuiaYNoEditarlaAbierta()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var guia = Guia(Nombre("Guia"));
            var nombre = Nombre("Premio");
            // The creation form offers the guides as guiaIds fields.
            Assert.Contains("guiaIds", c.Get("Premios/CrearPremio"));
            // Id 0 creates the edition, and the one checked guide becomes an active PremioGuias
            // link.
            c.Post("Premios/EditarPremio", "Premio.PremioID", "0", "Premio.Descripcion", nombre, "Premio.Version", "2030", "Premio.TipoPremioID", "1", "guiaIds", guia.ToString());
            var id = (int)Sitio.Escalar("SELECT \"PremioID\" FROM dbo.\"Premios\" WHERE \"Descripcion\" = @p0", nombre);
            // Exactly one active link to that guide is expected.
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"PremioGuias\" WHERE \"PremioID\" = @p0 AND \"GuiaID\" = @p1 AND \"Estado\"", id, guia));
            // saving it with no guide checked unassigns the guide
            var sinGuias = Texto(c.Post("Premios/EditarPremio", "Premio.PremioID", id.ToString(), "Premio.Descripcion", nombre, "Premio.Version", "2030", "Premio.TipoPremioID", "1"));
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"PremioGuias\" WHERE \"PremioID\" = @p0 AND \"Estado\"", id));
            // Saving an existing edition does not report a creation.
            Assert.DoesNotContain("Se creó", sinGuias);
            // CambiarEstado sent from the editions page answers 'True', after which the edition
            // page says it is active. HtmlDecode lets the accented text match even if the page
            // writes it as an entity.
            Assert.Equal("True", Texto(c.Enviar("Premios", "Premios/CambiarEstado/" + id)));
            Assert.Contains("está activo", System.Net.WebUtility.HtmlDecode(c.Get("Premios/EditarPremio/" + id)));
        }

        [Fact]
        public void CerrarEdicionCierraPostulacionesYDesactivaPostulantes()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // An open edition with one application in state ABIERTO and one active Postulantes
            // row, both to be closed along with it.
            var premio = Premio(true);
            var ip = (int)Sitio.Escalar("INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"Estado\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") VALUES ('Inst', 'ABIERTO', 1, @p0, 1) RETURNING \"InstitucionPostulanteID\"", premio);
            var p = (int)Sitio.Escalar("INSERT INTO dbo.\"Postulantes\" (\"PremioID\", \"IsActive\") VALUES (@p0, true) RETURNING \"PostulanteID\"", premio);
            // A plain GET does not toggle the edition, as the next assertion checks.
            c.Get("Premios/CambiarEstado/" + premio);
            Assert.Equal(true, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Premios\" WHERE \"PremioID\" = @p0", premio));
            // Sent through Enviar, the toggle closes the edition, marks its application CERRADO
            // and deactivates its Postulantes row.
            Assert.Equal("True", Texto(c.Enviar("Premios", "Premios/CambiarEstado/" + premio)));
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Premios\" WHERE \"PremioID\" = @p0", premio));
            Assert.Equal("CERRADO", Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"InstitucionPostulantes\" WHERE \"InstitucionPostulanteID\" = @p0", ip));
            Assert.Equal(false, Sitio.Escalar("SELECT \"IsActive\" FROM dbo.\"Postulantes\" WHERE \"PostulanteID\" = @p0", p));
        }

        [Fact]
        public void CrearGuiaYVerSusCriterios()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var nombre = Nombre("Guia");
            Assert.Contains("Guardar", c.Get("Guia/CrearGuia"));
            // Id 0 creates a guide.
            c.Post("Guia/EditarGuia", "GuiaID", "0", "Descripcion", nombre, "Estado", "true");
            Assert.Contains(nombre, c.Get("Guia?Busqueda=" + Uri.EscapeDataString(nombre)));
            var id = (int)Sitio.Escalar("SELECT \"GuiaID\" FROM dbo.\"Guias\" WHERE \"Descripcion\" = @p0", nombre);
            Assert.Contains("Guardar criterio", c.Get("Guia/Index/" + id));
            // Adds eleven guides named with the description plus '01' to '11'; to_char with FM00
            // pads to two digits without a leading space. Twelve guides then match the search, so
            // it spans two pages.
            Sitio.Escalar("INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") SELECT @p0 || to_char(i, 'FM00'), true FROM generate_series(1, 11) i", nombre);
            Assert.Contains("Página 2 de 2", c.Get("Guia?page=2&Busqueda=" + Uri.EscapeDataString(nombre)));
            // The first page links to page 2 with the search term kept, the & written as &amp; in
            // the HTML.
            Assert.Contains("page=2&amp;Busqueda=", c.Get("Guia?Busqueda=" + Uri.EscapeDataString(nombre)));
            // A GET leaves the guide active; only the Enviar call from the search page inactivates
            // it.
            c.Get("Guia/InactivarGuia/" + id);
            Assert.Equal(true, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Guias\" WHERE \"GuiaID\" = @p0", id));
            c.Enviar("Guia?Busqueda=" + Uri.EscapeDataString(nombre), "Guia/InactivarGuia/" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Guias\" WHERE \"GuiaID\" = @p0", id));
        }

        [Fact]
        public void CrearCriterioDesdeLaGuia()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var guia = Guia(Nombre("Guia"));
            var nombre = Nombre("Criterio");
            // Id 0 creates a criterion in the guide.
            var r = c.Post("Criterios/NuevoCriterio", "CriterioID", "0", "GuiaID", guia.ToString(), "Codigo", "C1", "Descripcion", nombre, "Estado", "true");
            var id = (int)Sitio.Escalar("SELECT \"CriterioID\" FROM dbo.\"Criterios\" WHERE \"Descripcion\" = @p0 AND \"GuiaID\" = @p1", nombre, guia);
            // The response comes from the page the post ends on. Its query must name the new
            // criterion, and it shows the sub-criterion form.
            Assert.Contains("criterioId=" + id, r.RequestMessage.RequestUri.Query);
            Assert.Contains("Guardar subcriterio", Texto(r));
            // Eleven more criteria matching the description give twelve results over two pages.
            Sitio.Escalar("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") SELECT 'C2', @p0 || to_char(i, 'FM00'), true, @p1 FROM generate_series(1, 11) i", nombre, guia);
            Assert.Contains("Página 2 de 2", c.Get("Criterios?page=2&Busqueda=" + Uri.EscapeDataString(nombre)));
            Assert.Contains("page=2&amp;Busqueda=", c.Get("Criterios?Busqueda=" + Uri.EscapeDataString(nombre)));
            // Neither GET inactivates the criterion; only InactivarCriterioGuia sent from the
            // guide page does.
            c.Get("Criterios/InactivarCriterio/" + id);
            c.Get("Criterios/InactivarCriterioGuia/" + id);
            Assert.Equal(true, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Criterios\" WHERE \"CriterioID\" = @p0", id));
            c.Enviar("Guia/Index/" + guia, "Criterios/InactivarCriterioGuia/" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Criterios\" WHERE \"CriterioID\" = @p0", id));
        }

        [Fact]
        public void CrearYEditarSubCriterio()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var criterio = (int)Sitio.Escalar("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") VALUES ('C1', 'Criterio', true, @p0) RETURNING \"CriterioID\"", Guia(Nombre("Guia")));
            var nombre = Nombre("Sub");
            // Id 0 creates the sub-criterion, and the response page lists it.
            var r = c.Post("SubCriterios/NuevoSubCriterio", "SubCriterioID", "0", "CriterioID", criterio.ToString(), "Codigo", "S1", "Descripcion", nombre, "Estado", "true");
            Assert.Contains(nombre, Texto(r));
            var id = (int)Sitio.Escalar("SELECT \"SubCriterioID\" FROM dbo.\"SubCriterios\" WHERE \"Descripcion\" = @p0", nombre);
            Assert.Contains(nombre, c.Get("SubCriterios/EditarSubCriterio?subcriterioID=" + id));
            // Posting the real id with code S2 edits the row in place.
            c.Post("SubCriterios/EditarSubCriterio", "SubCriterioID", id.ToString(), "CriterioID", criterio.ToString(), "Codigo", "S2", "Descripcion", nombre, "Estado", "true");
            Assert.Equal("S2", Sitio.Escalar("SELECT \"Codigo\" FROM dbo.\"SubCriterios\" WHERE \"SubCriterioID\" = @p0", id));
        }

        [Fact]
        public void CrearEjemploDesdeLaGuiaYElegirSubCriterio()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            var guia = Guia(Nombre("Guia"));
            var criterio = (int)Sitio.Escalar("INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"GuiaID\") VALUES ('C1', 'Criterio', true, @p0) RETURNING \"CriterioID\"", guia);
            var sub = Nombre("Sub");
            var s = (int)Sitio.Escalar("INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Descripcion\", \"Estado\", \"CriterioID\") VALUES ('S1', @p0, true, @p1) RETURNING \"SubCriterioID\"", sub, criterio);
            // The sub-criterion list for the criterion includes the new sub-criterion.
            Assert.Contains(sub, c.Get("Ejemplos/GetSubCriterios?criterioid=" + criterio));
            var guiaPagina = "Guia/Index/" + guia + "?criterioId=" + criterio + "&subcriterioId=" + s;
            // With criterioId and subcriterioId in the query, the guide page carries the chosen
            // sub-criterion as a hidden form field.
            Assert.Contains("name=\"SubCriterioID\" type=\"hidden\" value=\"" + s + "\"", c.Get(guiaPagina));
            var nombre = Nombre("Ejemplo");
            var r = c.Post("Ejemplos/NuevoEjemplo", "EjemploID", "0", "SubCriterioID", s.ToString(), "Codigo", "E1", "Descripcion", nombre, "Estado", "true");
            Assert.Contains(nombre, Texto(r));
            // Exactly one example with that description is expected under the chosen
            // sub-criterion.
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"Ejemploes\" WHERE \"Descripcion\" = @p0 AND \"SubCriterioID\" = @p1", nombre, s));
            var ej = (int)Sitio.Escalar("SELECT \"EjemploID\" FROM dbo.\"Ejemploes\" WHERE \"Descripcion\" = @p0", nombre);
            // Eleven more matching examples make the search span two pages.
            Sitio.Escalar("INSERT INTO dbo.\"Ejemploes\" (\"Codigo\", \"Descripcion\", \"Estado\", \"SubCriterioID\") SELECT 'E2', @p0 || to_char(i, 'FM00'), true, @p1 FROM generate_series(1, 11) i", nombre, s);
            Assert.Contains("Página 2 de 2", c.Get("Ejemplos?page=2&Busqueda=" + Uri.EscapeDataString(nombre)));
            Assert.Contains("page=2&amp;Busqueda=", c.Get("Ejemplos?Busqueda=" + Uri.EscapeDataString(nombre)));
            // Neither GET inactivates the example; only InactivarEjemplo sent through Enviar from
            // the search page does.
            c.Get("Ejemplos/InactivarEjemplo?ejemploID=" + ej);
            c.Get("Ejemplos/InactivarEjemploGuia?ejemploID=" + ej);
            Assert.Equal(true, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Ejemploes\" WHERE \"EjemploID\" = @p0", ej));
            c.Enviar("Ejemplos?Busqueda=" + Uri.EscapeDataString(nombre), "Ejemplos/InactivarEjemplo?ejemploID=" + ej);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Ejemploes\" WHERE \"EjemploID\" = @p0", ej));
        }

        [Fact]
        public void CalendarioDeLaEdicion()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            // A closed edition whose id appears in the calendar title and in the event
            // description.
            var premio = Premio(false).ToString();
            Assert.Contains("Calendario de la edición " + premio, c.Get("Agenda/Index?premioID=" + premio));
            // Dates and times are posted as separate fields: start 2030-03-10 08:00, end
            // 2030-03-12 17:00.
            c.Post("Agenda/SaveEvent", "AgendaId", "0", "title", "Visita", "className", "azul", "start", "2030-03-10", "timeStart", "08:00", "end", "2030-03-12", "timeEnd", "17:00", "PremioID", premio, "description", "Evento " + premio);
            // The edition is new, so its only agenda row is this event.
            var id = (int)Sitio.Escalar("SELECT \"AgendaID\" FROM dbo.\"Agendas\" WHERE \"PremioID\" = @p0", int.Parse(premio));
            Assert.Contains("<option value=\"" + id + "\">Evento " + premio + "</option>", c.Get("PostulanteAgenda/CrearPostulanteAgenda"));
            // The stored end is 2030-03-11 17:00, one day before the posted end date.
            Assert.Equal(new DateTime(2030, 3, 11, 17, 0, 0), Sitio.Escalar("SELECT \"FechaHoraFinal\" FROM dbo.\"Agendas\" WHERE \"AgendaID\" = @p0", id));
            Assert.Contains("\"success\":true", Texto(c.Post("Agenda/EditEvent", "AgendaId", id.ToString(), "title", "Visita final", "PremioID", premio)));
            Assert.Contains("Visita final", c.Get("Agenda/GetEvents?premioID=" + premio));
            // After deletion, the edition's event feed is an empty JSON array.
            c.Post("Agenda/DeleteEvent", "AgendaId", id.ToString());
            Assert.Equal("[]", c.Get("Agenda/GetEvents?premioID=" + premio));
            // a search's second page is reached through its link
            var n = Nombre("Paginado");
            // Twelve agenda rows with PremioID 0, whose descriptions are the name plus '01' to
            // '12'.
            Sitio.Escalar("INSERT INTO dbo.\"Agendas\" (\"Actividad\", \"Descripcion\", \"FechaHoraInicio\", \"FechaHoraFinal\", \"PremioID\", \"Estado\", \"IsActive\") SELECT 'Visita', @p0 || to_char(i, 'FM00'), now(), now(), 0, true, true FROM generate_series(1, 12) i", n);
            // The first page's Siguiente link keeps the search term, with its space written as
            // %20.
            Assert.Contains("Busqueda=" + n.Replace(" ", "%20") + "\">Siguiente", c.Get("Agenda/Index?Busqueda=" + Uri.EscapeDataString(n)));
            // Row '01' is expected on the second page; the '<' anchors it to the end of the
            // element text.
            Assert.Contains(n + "01<", c.Get("Agenda/Index?page=2&Busqueda=" + Uri.EscapeDataString(n)));
        }
    }
}
