-- Rows the code expects to exist: the roles it names and the award types PNC, PPC and PIMP.
INSERT INTO "dbo"."AspNetRoles" ("Id", "Name", "RoleCodigo") VALUES
  ('ADMIN', 'ADMIN', 'ADMIN'),
  ('JURADO', 'JURADO', 'JURADO'),
  ('SECRETARIA-JURADO', 'SECRETARIA-JURADO', 'SECRETARIA-JURADO'),
  ('EVALUADOR-INTERNO', 'EVALUADOR-INTERNO', 'EVALUADOR-INTERNO'),
  ('EVALUADOR-EXTERNO', 'EVALUADOR-EXTERNO', 'EVALUADOR-EXTERNO'),
  ('COORDINADOR-EVALUADOR-EXTERNO', 'COORDINADOR-EVALUADOR-EXTERNO', 'COORDINADOR-EVALUADOR-EXTERNO'),
  ('POSTULANTE', 'POSTULANTE', 'POSTULANTE');
INSERT INTO "dbo"."TipoPremios" ("Descripcion", "Siglas", "Estado") VALUES
  ('Premio Nacional a la Calidad', 'PNC', true),
  ('Premio a las Prácticas Promisorias', 'PPC', true),
  ('Premio a la Innovación y Mejora en el Sector Público', 'PIMP', true);
