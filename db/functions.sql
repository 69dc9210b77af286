-- Stored procedures as PostgreSQL functions. An evaluator's score on a sub-criterion is (P+D+C+A)/4 (each 0-100); rows with Estado only.
CREATE OR REPLACE FUNCTION dbo.puntuacion_evaluadores(premioid integer, institucionid integer)
RETURNS TABLE ("CriterioID" integer, "CriterioCodigo" text, "SubCriterioID" integer, "SubCriterioCodigo" text,
  "EvaluadorID" integer, "Evaluador" text, "Pre" numeric, "Post" numeric)
LANGUAGE sql STABLE AS $$
-- one row per evaluator and sub-criterion of the application: (P+D+C+A)/4 before (Pre) and after (Post) the site visit
SELECT c."CriterioID", c."Codigo", s."SubCriterioID", s."Codigo", g."EvaluadorID", g."NombreEvaluador",
  (g."PuntuacionP" + g."PuntuacionD" + g."PuntuacionC" + g."PuntuacionA") / 4,
  (g."PuntuacionPPostVisita" + g."PuntuacionDPostVisita" + g."PuntuacionCPostVisita" + g."PuntuacionAPostVisita") / 4
FROM dbo."GuiaPostulantePuntuacions" g
JOIN dbo."InstitucionPostulantes" i ON i."InstitucionPostulanteID" = g."InstitucionPostulanteID"
JOIN dbo."SubCriterios" s ON s."SubCriterioID" = g."SubCriterioID"
JOIN dbo."Criterios" c ON c."CriterioID" = s."CriterioID"
WHERE g."Estado" AND g."InstitucionPostulanteID" = institucionid AND i."PremioID" = premioid $$;

CREATE OR REPLACE FUNCTION dbo.sp_calcularpuntuacionsubcriterios(premioid integer, institucionid integer)
RETURNS TABLE ("InstitucionPostulanteID" integer, "CriterioID" integer, "CriterioCodigo" text, "SubCriterioID" integer,
  "SubCriterioCodigo" text, "Puntuacion" numeric)
LANGUAGE sql STABLE AS $$
-- Puntuacion = average over the evaluators of their pre-visit sub-criterion score
SELECT institucionid, "CriterioID", "CriterioCodigo", "SubCriterioID", "SubCriterioCodigo", round(avg("Pre"), 2)
FROM dbo.puntuacion_evaluadores(premioid, institucionid) GROUP BY 2, 3, 4, 5 ORDER BY 3, 5 $$;

CREATE OR REPLACE FUNCTION dbo.sp_calcularpuntuacionsubcriteriospostvisita(premioid integer, institucionid integer)
RETURNS TABLE ("InstitucionPostulanteID" integer, "CriterioID" integer, "CriterioCodigo" text, "SubCriterioID" integer,
  "SubCriterioCodigo" text, "Puntuacion" numeric)
LANGUAGE sql STABLE AS $$
-- Puntuacion = average over the evaluators of their post-visit sub-criterion score
SELECT institucionid, "CriterioID", "CriterioCodigo", "SubCriterioID", "SubCriterioCodigo", round(avg("Post"), 2)
FROM dbo.puntuacion_evaluadores(premioid, institucionid) GROUP BY 2, 3, 4, 5 ORDER BY 3, 5 $$;

CREATE OR REPLACE FUNCTION dbo.sp_calcularpuntuacion(premioid integer, institucionid integer)
RETURNS TABLE ("InstitucionPostulanteID" integer, "Tipo" text, "CriterioID" integer, "CriterioCodigo" text,
  "SubCriterioID" integer, "SubCriterioCodigo" text, "EvaluadorID" integer, "Evaluador" text,
  "PromedioEvaluador" numeric, "PuntuacionTotal" numeric)
LANGUAGE sql STABLE AS $$
-- SubCriterio rows: each evaluator's score (PuntuacionTotal 0); Criterio rows: average of all its scores; sum of PuntuacionTotal = application total (post-visit values, which equal pre-visit until revised)
SELECT institucionid, 'SubCriterio', "CriterioID", "CriterioCodigo", "SubCriterioID", "SubCriterioCodigo", "EvaluadorID", "Evaluador",
  round("Post", 2), 0::numeric
FROM dbo.puntuacion_evaluadores(premioid, institucionid)
UNION ALL
SELECT institucionid, 'Criterio', "CriterioID", "CriterioCodigo", NULL, NULL, NULL, NULL, NULL, round(avg("Post"), 2)
FROM dbo.puntuacion_evaluadores(premioid, institucionid) GROUP BY "CriterioID", "CriterioCodigo"
ORDER BY 2, 4, 6, 7 $$;

CREATE OR REPLACE FUNCTION dbo.sp_calcularpuntuaciontotalevaluador(premioid integer, institucionid integer)
RETURNS TABLE ("InstitucionPostulanteID" integer, "CriterioID" integer, "CriterioCodigo" text, "Iniciales" text,
  "Puntuaciones" text, "PuntuacionTotal" numeric)
LANGUAGE sql STABLE AS $$
-- per criterion: Iniciales = "NNxy,..." (evaluator number, initials), Puntuaciones = each evaluator's average in that order, PuntuacionTotal = average of all its scores
WITH h AS (SELECT * FROM dbo.puntuacion_evaluadores(premioid, institucionid)),
n AS (SELECT "EvaluadorID", to_char(row_number() OVER (ORDER BY "EvaluadorID"), 'FM00') || rpad(COALESCE(upper(left(min(trim("Evaluador")), 1)
  || left(regexp_replace(min(trim("Evaluador")), '^.*\s', ''), 1)), ''), 2, '-') AS ini FROM h GROUP BY "EvaluadorID")
SELECT institucionid, c."CriterioID", c."CriterioCodigo",
  (SELECT string_agg(ini, ',' ORDER BY ini) FROM n),
  string_agg(COALESCE((SELECT round(avg(h."Post"), 2) FROM h WHERE h."CriterioID" = c."CriterioID" AND h."EvaluadorID" = n."EvaluadorID")::text, ''), ',' ORDER BY n.ini),
  (SELECT round(avg(h."Post"), 2) FROM h WHERE h."CriterioID" = c."CriterioID")
FROM (SELECT DISTINCT "CriterioID", "CriterioCodigo" FROM h) c CROSS JOIN n
GROUP BY c."CriterioID", c."CriterioCodigo" ORDER BY 3 $$;

CREATE OR REPLACE FUNCTION dbo.sp_calcularpuntuacionpremio(premioid integer)
RETURNS TABLE ("InstitucionPostulanteID" integer, "InstitucionNombre" text, "PuntuacionTotal" numeric)
LANGUAGE sql STABLE AS $$
-- per application of the edition: sum of sp_CalcularPuntuacion's PuntuacionTotal (0 when unscored), highest first
SELECT i."InstitucionPostulanteID", i."InstitucionNombre",
  COALESCE((SELECT sum(p."PuntuacionTotal") FROM dbo.sp_calcularpuntuacion(premioid, i."InstitucionPostulanteID") p), 0)
FROM dbo."InstitucionPostulantes" i WHERE i."PremioID" = premioid ORDER BY 3 DESC, 1 $$;

CREATE OR REPLACE FUNCTION dbo.sp_removerguiapostulantespuntuacion("institucionId" integer)
RETURNS void LANGUAGE sql AS $$
DELETE FROM dbo."GuiaPostulantePuntuacions" WHERE "InstitucionPostulanteID" = "institucionId" $$;

CREATE OR REPLACE FUNCTION dbo.sp_removerevaluadorguiapostulantespuntuacion("evaluadorId" integer, "equipoId" integer)
RETURNS void LANGUAGE sql AS $$
-- the evaluator's scores on the applications of the team of assignment "equipoId" (the caller passes an EquipoEvaluadorID)
DELETE FROM dbo."GuiaPostulantePuntuacions" WHERE "EvaluadorID" = "evaluadorId" AND "InstitucionPostulanteID" IN
  (SELECT e."InstitucionPostulanteID" FROM dbo."EquipoEvaluadors" e JOIN dbo."EquipoEvaluadors" a ON a."EquipoEvaluadorID" = "equipoId"
   WHERE e."EquipoEvaluadorID" = a."EquipoEvaluadorID" OR e."EquipoID" = a."EquipoID") $$;
