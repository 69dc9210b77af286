/*
 * Checks the scoring SQL functions against a memoria built by hand, whose expected averages follow
 * from the table in Memoria's comment. Memoria creates the edition, guide, criteria, sub-criteria,
 * two applications and their scores in one statement and returns the ids, so each call gets its
 * own edition. Consulta then calls a function with that edition and memoria as @p0 and @p1 and
 * returns a single value. That value is usually a string_agg of the rows, so one assertion checks
 * a whole result set.
 */
using System;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class PuntuacionFuncionesTests
    {
        // Memoria "A" with criteria 1 (1.1, 1.2) and 2 (2.1), two evaluators; (P+D+C+A)/4 pre -> post:
        // Juan Perez (10): 1.1 70 -> 75, 1.2 20 -> 20, 2.1 50 -> 90; Maria Rosa Gomez (20): 1.1 60, 1.2 40, 2.1 25 -> 70; one inactive row.
        // Memoria "B" of the same edition has no scores. Returns premio, memoria A, name prefix.
        static Tuple<int, int, string> Memoria()
        {
            var nombre = "Puntuacion " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Chained CTEs pass generated ids forward: criteria by code to sub-criteria, edition
            // and guide to PremioGuias, and that link to both applications. The score table is
            // joined on sub-criterion code and restricted to application A. The result is
            // 'premio,memoriaA,count', split on commas.
            var ids = ((string)Sitio.Escalar(
                "WITH p AS (INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Estado\", \"TipoPremioID\") SELECT @p0, false, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"), "
                + "g AS (INSERT INTO dbo.\"Guias\" (\"Descripcion\", \"Estado\") VALUES (@p0, false) RETURNING \"GuiaID\"), "
                + "c AS (INSERT INTO dbo.\"Criterios\" (\"Codigo\", \"Estado\", \"GuiaID\") SELECT v, true, \"GuiaID\" FROM g, (VALUES ('1'), ('2')) x(v) RETURNING \"CriterioID\", \"Codigo\"), "
                + "s AS (INSERT INTO dbo.\"SubCriterios\" (\"Codigo\", \"Estado\", \"CriterioID\") SELECT v, true, \"CriterioID\" FROM c JOIN (VALUES ('1', '1.1'), ('1', '1.2'), ('2', '2.1')) x(k, v) ON k = \"Codigo\" RETURNING \"SubCriterioID\", \"Codigo\"), "
                + "pg AS (INSERT INTO dbo.\"PremioGuias\" (\"PremioID\", \"GuiaID\", \"Estado\") SELECT \"PremioID\", \"GuiaID\", true FROM p, g RETURNING \"PremioGuiaID\", \"PremioID\"), "
                + "i AS (INSERT INTO dbo.\"InstitucionPostulantes\" (\"InstitucionNombre\", \"InstitucionID\", \"PremioID\", \"PremioGuiaID\") SELECT @p0 || n, 0, \"PremioID\", \"PremioGuiaID\" FROM pg, (VALUES (' A'), (' B')) x(n) RETURNING \"InstitucionPostulanteID\", \"InstitucionNombre\"), "
                + "x AS (INSERT INTO dbo.\"GuiaPostulantePuntuacions\" (\"InstitucionPostulanteID\", \"SubCriterioID\", \"EvaluadorID\", \"NombreEvaluador\", \"EquipoEvaluadorID\", \"PuntuacionP\", \"PuntuacionD\", \"PuntuacionC\", \"PuntuacionA\", "
                + "\"PuntuacionPPostVisita\", \"PuntuacionDPostVisita\", \"PuntuacionCPostVisita\", \"PuntuacionAPostVisita\", \"FechaHora\", \"Estado\") "
                + "SELECT \"InstitucionPostulanteID\", \"SubCriterioID\", e, nom, 0, p1, d1, c1, a1, p2, d2, c2, a2, now(), est FROM i, s JOIN (VALUES "
                + "('1.1', 10, 'Juan Perez', 40, 60, 80, 100, 60, 60, 80, 100, true), ('1.2', 10, 'Juan Perez', 20, 20, 20, 20, 20, 20, 20, 20, true), ('2.1', 10, 'Juan Perez', 50, 50, 50, 50, 90, 90, 90, 90, true), "
                + "('1.1', 20, 'Maria Rosa Gomez', 30, 50, 70, 90, 30, 50, 70, 90, true), ('1.2', 20, 'Maria Rosa Gomez', 40, 40, 40, 40, 40, 40, 40, 40, true), ('2.1', 20, 'Maria Rosa Gomez', 10, 20, 30, 40, 70, 70, 70, 70, true), "
                + "('1.1', 20, 'Maria Rosa Gomez', 100, 100, 100, 100, 100, 100, 100, 100, false)) v(sc, e, nom, p1, d1, c1, a1, p2, d2, c2, a2, est) ON sc = \"Codigo\" "
                + "WHERE \"InstitucionNombre\" = @p0 || ' A' RETURNING 1) "
                + "SELECT (SELECT \"PremioID\" FROM p) || ',' || (SELECT \"InstitucionPostulanteID\" FROM i WHERE \"InstitucionNombre\" = @p0 || ' A') || ',' || (SELECT count(*) FROM x)", nombre)).Split(',');
            // Seven score rows are expected, six active and one inactive; fewer means a code in
            // the score table matched no sub-criterion.
            Assert.Equal("7", ids[2]);
            return Tuple.Create(int.Parse(ids[0]), int.Parse(ids[1]), nombre);
        }

        static object Consulta(string sql, Tuple<int, int, string> m)
        {
            return Sitio.Escalar(sql, m.Item1, m.Item2);
        }

        [Fact]
        public void TotalesDeUnaMemoriaPuntuada()
        {
            var m = Memoria();
            // criterion 1 = avg(75, 20, 60, 40) = 48.75, criterion 2 = avg(90, 70) = 80; total 128.75
            Assert.Equal(128.75m, (decimal)Consulta("SELECT sum(\"PuntuacionTotal\") FROM sp_CalcularPuntuacion(@p0, @p1)", m));
            // Criterion totals without an evaluator, two decimals each, sorted by code.
            Assert.Equal("1=48.75 2=80.00", Consulta("SELECT string_agg(\"CriterioCodigo\" || '=' || \"PuntuacionTotal\", ' ' ORDER BY \"CriterioCodigo\") FROM sp_CalcularPuntuacion(@p0, @p1) WHERE \"Tipo\" = 'Criterio' AND \"EvaluadorID\" IS NULL", m));
            // Sub-criterion rows with a zero total hold each evaluator's post-visit average, e.g.
            // Juan Perez on 1.1: (60 + 60 + 80 + 100) / 4 = 75. Maria Rosa Gomez's 1.1 is 60, so
            // her inactive row of 100 is left out.
            Assert.Equal("1.1/10=75.00 1.1/20=60.00 1.2/10=20.00 1.2/20=40.00 2.1/10=90.00 2.1/20=70.00",
                Consulta("SELECT string_agg(\"SubCriterioCodigo\" || '/' || \"EvaluadorID\" || '=' || \"PromedioEvaluador\", ' ' ORDER BY \"SubCriterioCodigo\", \"EvaluadorID\") FROM sp_CalcularPuntuacion(@p0, @p1) WHERE \"Tipo\" = 'SubCriterio' AND \"PuntuacionTotal\" = 0", m));
            var sub = "SELECT string_agg(\"SubCriterioCodigo\" || '=' || \"Puntuacion\", ' ' ORDER BY \"SubCriterioCodigo\") FROM {0}(@p0, @p1)";
            // Pre-visit averages over both evaluators: 1.1 = (70 + 60) / 2 = 65, 1.2 = (20 + 40) /
            // 2 = 30, 2.1 = (50 + 25) / 2 = 37.5.
            Assert.Equal("1.1=65.00 1.2=30.00 2.1=37.50", Consulta(string.Format(sub, "sp_CalcularPuntuacionSubCriterios"), m));
            // Post-visit: 1.1 = (75 + 60) / 2 = 67.5 and 2.1 = (90 + 70) / 2 = 80, with 1.2
            // unchanged at 30.
            Assert.Equal("1.1=67.50 1.2=30.00 2.1=80.00", Consulta(string.Format(sub, "sp_CalcularPuntuacionSubCriteriosPostVisita"), m));
        }
    }
}
