/*
 * Exercises the admin catalog screens end to end against the running site and its PostgreSQL
 * database; the SQL uses quoted identifiers, ||, RETURNING and generate_series. Each case saves a
 * form over HTTP, finds the new row by its unique name with a direct query, then drives the list,
 * search, edit or inactivate pages and reads the outcome back from the table. Most rows are left
 * in place, so the unique names keep each case independent of earlier runs. Some cases insert
 * parent rows directly so that the forms have something to offer.
 */
using System;
using System.Net.Http;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class CatalogosTests
    {
        /// <summary>
        /// Appends eight hex digits from a Guid, so Nuevo("Estado ") gives something like "Estado
        /// 3f2a9c1b", and searches and lookups by name match only this run's row.
        /// </summary>
        static string Nuevo(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        static HttpClient Admin() { var c = Sitio.Cliente(); c.Sesion("ADMIN"); return c; }

        /// <summary>
        /// Convert.ToInt32 accepts whatever numeric type the driver returns for the queried column.
        /// </summary>
        static int Id(string sql, params object[] valores) { return Convert.ToInt32(Sitio.Escalar(sql, valores)); }

        // A saved form redirects to the controller's list.
        static void Guardado(HttpResponseMessage r, string lista) { Assert.Equal("/" + lista, r.RequestMessage.RequestUri.AbsolutePath); }

        /// <summary>
        /// HttpClient follows the redirect after a save, so Guardado sees the list's path in the
        /// final request; a form that is shown again stays on the edit URL and fails that check.
        /// </summary>
        [Fact]
        public void TipoPremioSeCreaSeBuscaYSeInactiva()
        {
            var c = Admin(); var n = Nuevo("Tipo premio ");
            Guardado(c.Post("TipoPremio/EditarTipoPremio", "TipoPremioID", "0", "Descripcion", n, "Siglas", "TP", "Estado", "true"), "TipoPremio");
            Assert.Contains(n, c.Get("TipoPremio?Busqueda=" + Uri.EscapeDataString(n)));
            var id = Id("SELECT \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Descripcion\" = @p0", n);
            // Inactivation is a plain GET whose response is ignored; only the Estado column read
            // back afterwards is checked.
            c.Get("TipoPremio/InactivarTipoPremio?tipopremioID=" + id);
            // Assert.Equal compares as object here, so the column must come back as a boxed bool
            // false, not as 0.
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"TipoPremios\" WHERE \"TipoPremioID\" = @p0", id));
        }

        // Twelve matches of a search make two pages of ten, in descending order; the links keep the search.
        [Fact]
        public void ListaBuscadaSePaginaDeDiezEnDiez()
        {
            var c = Admin(); var n = Nuevo("Paginado ");
            // One statement inserts twelve rows named n01 to n12; FM00 pads to two digits with no
            // leading space, so each name ends in exactly two digits.
            Sitio.Escalar("INSERT INTO dbo.\"TipoPremios\" (\"Descripcion\", \"Siglas\", \"Estado\") SELECT @p0 || to_char(i, 'FM00'), 'PG', true FROM generate_series(1, 12) i", n);
            var primera = c.Get("TipoPremio?Busqueda=" + Uri.EscapeDataString(n));
            Assert.Contains("Página 1 de 2", primera);
            // Descending order puts n12 down to n03 on page one and n02 and n01 on page two; the
            // trailing < pins each name to its end, so n01 cannot match inside a longer name.
            Assert.Contains(n + "03<", primera);
            Assert.DoesNotContain(n + "02<", primera);
            // The link is HTML-encoded, so & appears as &amp;, and the single space in the prefix
            // is written as %20; the page number comes before the search.
            Assert.Contains("page=2&amp;Busqueda=" + n.Replace(" ", "%20") + "\">Siguiente", primera);
            var segunda = c.Get("TipoPremio?page=2&Busqueda=" + Uri.EscapeDataString(n));
            Assert.Contains(n + "01<", segunda);
            Assert.DoesNotContain(n + "03<", segunda);
            // The last page has no next link but links back to page one with the search kept.
            Assert.DoesNotContain("Siguiente", segunda);
            Assert.Contains("page=1&amp;Busqueda=", segunda);
        }

        [Fact]
        public void TipoDocumentoSeCreaSeBuscaYSeInactiva()
        {
            var c = Admin(); var n = Nuevo("Tipo documento ");
            Guardado(c.Post("TipoDocumento/EditarTipoDocumento", "TipoDocumentoID", "0", "Descripcion", n, "Estado", "true"), "TipoDocumento");
            Assert.Contains(n, c.Get("TipoDocumento?Busqueda=" + Uri.EscapeDataString(n)));
            var id = Id("SELECT \"TipoDocumentoID\" FROM dbo.\"TipoDocumentoes\" WHERE \"Descripcion\" = @p0", n);
            c.Get("TipoDocumento/InactivarTipoDocumento?tipoDocumentoID=" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"TipoDocumentoes\" WHERE \"TipoDocumentoID\" = @p0", id));
        }

        [Fact]
        public void EstadoActividadSeCreaSeBuscaYSeInactiva()
        {
            var c = Admin(); var n = Nuevo("Estado ");
            // No Estado field is posted; only its value after inactivation is checked.
            Guardado(c.Post("EstadoActividad/EditarEstadoActividad", "EstadoActividadID", "0", "Descripcion", n), "EstadoActividad");
            Assert.Contains(n, c.Get("EstadoActividad?Busqueda=" + Uri.EscapeDataString(n)));
            var id = Id("SELECT \"EstadoActividadID\" FROM dbo.\"EstadoActividads\" WHERE \"Descripcion\" = @p0", n);
            c.Get("EstadoActividad/InactivarEstadoActividad?estadoActividadID=" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"EstadoActividads\" WHERE \"EstadoActividadID\" = @p0", id));
        }

        [Fact]
        public void PersonaSeCreaConSuRolYSeInactiva()
        {
            var c = Admin(); var n = Nuevo("Persona ");
            // The create form must list the JURADO role as an option before a Persona is saved
            // with it.
            Assert.Contains("<option value=\"JURADO\">JURADO</option>", c.Get("Personas/CrearPersona"));
            Guardado(c.Post("Personas/EditarPersona", "PersonaID", "0", "Nombre", n, "RoleID", "JURADO"), "Personas");
            Assert.Contains(n, c.Get("Personas?Busqueda=" + Uri.EscapeDataString(n)));
            // Matching on RoleID as well proves that the role chosen in the form was stored.
            var id = Id("SELECT \"PersonaID\" FROM dbo.\"Personas\" WHERE \"Nombre\" = @p0 AND \"RoleID\" = 'JURADO'", n);
            // The edit form must preselect the stored role; the string match depends on the markup
            // writing selected before value.
            Assert.Contains("<option selected=\"selected\" value=\"JURADO\">", c.Get("Personas/EditarPersona?personaID=" + id));
            c.Get("Personas/InactivarPersona?personaID=" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"Personas\" WHERE \"PersonaID\" = @p0", id));
        }

        [Fact]
        public void AgendaDePostulanteSeCreaSeEditaYSeInactiva()
        {
            var c = Admin();
            // An Agenda is inserted straight into the table with PremioID 0, and its new id is
            // taken from RETURNING so the create form can be checked to offer it.
            var agenda = Id("INSERT INTO dbo.\"Agendas\" (\"Actividad\", \"Descripcion\", \"FechaHoraInicio\", \"FechaHoraFinal\", \"PremioID\", \"Estado\", \"IsActive\") VALUES ('Visita', @p0, now(), now(), 0, true, true) RETURNING \"AgendaID\"", Nuevo("Evento "));
            Assert.Contains("<option value=\"" + agenda + "\">", c.Get("PostulanteAgenda/CrearPostulanteAgenda"));
            Guardado(c.Post("PostulanteAgenda/EditarPostulanteAgenda", "PostulanteAgendaID", "0", "AgendaID", agenda.ToString(), "PostulanteID", "1"), "PostulanteAgenda");
            var id = Id("SELECT \"PostulanteAgendaID\" FROM dbo.\"PostulantesAgendas\" WHERE \"AgendaID\" = @p0", agenda);
            // Searching by the id must list the row's edit link; the closing quote keeps id 12
            // from also matching 120.
            Assert.Contains("PostulanteAgenda/EditarPostulanteAgenda?postulanteAgendaID=" + id + "\"", c.Get("PostulanteAgenda?Busqueda=" + id));
            // Reposting with the existing id and PostulanteID 2 must update that row rather than
            // add one, which the read-back of 2 shows.
            Guardado(c.Post("PostulanteAgenda/EditarPostulanteAgenda", "PostulanteAgendaID", id.ToString(), "AgendaID", agenda.ToString(), "PostulanteID", "2"), "PostulanteAgenda");
            Assert.Equal(2, Id("SELECT \"PostulanteID\" FROM dbo.\"PostulantesAgendas\" WHERE \"PostulanteAgendaID\" = @p0", id));
            c.Get("PostulanteAgenda/InactivarPostulanteAgenda?postulanteagendaID=" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"PostulantesAgendas\" WHERE \"PostulanteAgendaID\" = @p0", id));
        }

        [Fact]
        public void DocumentoDePostulanteSeCreaSeEditaYSeInactiva()
        {
            var c = Admin(); var n = Nuevo("Documento ");
            // The create page's form posts to EditarCriterio, and the case saves through that same
            // action.
            Assert.Contains("action=\"/PostulanteDocumentos/EditarCriterio\"", c.Get("PostulanteDocumentos/CrearPostulanteDocumento"));
            Guardado(c.Post("PostulanteDocumentos/EditarCriterio", "PostulanteDocumentoID", "0", "Documento", n, "TipoDocumentoID", "1", "PostulanteID", "1", "PremioID", "1"), "PostulanteDocumentos");
            Assert.Contains(n, c.Get("PostulanteDocumentos?Busqueda=" + Uri.EscapeDataString(n)));
            var id = Id("SELECT \"PostulanteDocumentoID\" FROM dbo.\"PostulanteDocumentos\" WHERE \"Documento\" = @p0", n);
            // The edit page is reached through the EditarPorstulanteDocumentos action with its
            // porstulanteDocumentosID key and must show the saved name.
            Assert.Contains(n, c.Get("PostulanteDocumentos/EditarPorstulanteDocumentos?porstulanteDocumentosID=" + id));
            c.Get("PostulanteDocumentos/InactivarPostulanteDocumento?postulanteDocumentoID=" + id);
            Assert.Equal(false, Sitio.Escalar("SELECT \"Estado\" FROM dbo.\"PostulanteDocumentos\" WHERE \"PostulanteDocumentoID\" = @p0", id));
        }

        [Fact]
        public void RolSeCreaSeEditaYSeElimina()
        {
            // The name is built in upper case but posted in lower case, and the list and the table
            // are expected to hold it upper-cased.
            var c = Admin(); var n = Nuevo("rol").ToUpper();
            c.Post("Role/Create", "Nombre", n.ToLower());
            Assert.Contains(n, c.Get("Role"));
            // Role ids are strings, so the scalar is cast to string instead of being read through
            // Id.
            var id = (string)Sitio.Escalar("SELECT \"Id\" FROM dbo.\"AspNetRoles\" WHERE \"Name\" = @p0", n);
            // The edit posts the name plus a lower-case x and must come back with an upper-case X.
            c.Post("Role/Edit", "Id", id, "Nombre", n + "x");
            Assert.Contains(n + "X", c.Get("Role/Details/" + id));
            Assert.Contains(n + "X", c.Get("Role/Delete/" + id));
            // Delete only shows a confirmation page with the name; the DeleteConfirmed post
            // removes the row, and count(*) then returns a bigint 0.
            c.Post("Role/DeleteConfirmed", "Id", id);
            Assert.Equal(0L, Sitio.Escalar("SELECT count(*) FROM dbo.\"AspNetRoles\" WHERE \"Id\" = @p0", id));
        }

        [Fact]
        public void GalardonadoSeCreaSeEditaYSeListaPorEdicionOrganismoYVersion()
        {
            var c = Admin(); var n = Nuevo("Galardon ");
            // The award is inserted directly under the TipoPremio with Siglas PNC, with version
            // 2031 and Estado false.
            var premio = Id("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT @p0, '2031', false, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"", n);
            // Enviar is given the form page and the action it posts to; both the create save and
            // the edit save must end on the Galardonado list.
            Guardado(c.Enviar("Galardonado/CrearGalardonado", "Galardonado/EditarGalardonado", "Id", "0", "PremioID", premio.ToString(), "Galardon", n, "ReconocimientoInternacional", "No", "Version", "2031", "FechaPremiacion", "2031-11-20"), "Galardonado");
            var id = Id("SELECT \"Id\" FROM dbo.\"Galardonadoes\" WHERE \"Galardon\" = @p0 AND \"FechaPremiacion\" = '2031-11-20'", n);
            Guardado(c.Enviar("Galardonado/EditarGalardonado/" + id, "Galardonado/EditarGalardonado", "Id", id.ToString(), "PremioID", premio.ToString(), "Galardon", n + " oro", "ReconocimientoInternacional", "Sí", "Version", "2031", "FechaPremiacion", "2031-11-21"), "Galardonado");
            // OrganismoID is set to the row's own Id so that the by-organism list has a known
            // value to filter on; @p0 fills both places.
            Sitio.Escalar("UPDATE dbo.\"Galardonadoes\" SET \"OrganismoID\" = @p0 WHERE \"Id\" = @p0", id);
            // The renamed winner, with " oro" appended, must show on the full list and on each of
            // the three filtered lists.
            foreach (var lista in new[] { "Galardonado", "Galardonado/IndexByPremio?premioId=" + premio, "Galardonado/IndexByOrganismo?organismoId=" + id, "Galardonado/IndexByVersion?version=2031" })
                Assert.Contains(n + " oro", c.Get(lista));
        }
    }
}
