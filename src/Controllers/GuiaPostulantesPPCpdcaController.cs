/*
 * Serves the screens where evaluators review an applicant institution's guide entries
 * (GuiaPostulantes), and the forms that create or edit those entries. Index and IndexPostVisita
 * choose what to show from the user's Role and Aspirante flag. The evaluator branches gather
 * scores, team members and results from raw SQL queries into ViewBag. Per-entry navigation orders
 * an institution's entries by CriterioCodigo, SubCriterioCodigo and EmeploCodigo, then finds the
 * neighbour of the current entry with SkipWhile/Skip(1). Each evaluator's comments are kept as one
 * element of a JSON list stored in the entry's Comentario column. The private Puntuaciones helpers
 * write their query results into public fields, so callers read those fields right after calling
 * them.
 */
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using Npgsql;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// MVC controller with no parameterless constructor, so its thirteen repositories must be
    /// supplied through the constructor when the controller is created.
    /// </summary>
    public class GuiaPostulantesPPCpdcaController : Controller
    {
        /// <summary>
        /// Query sources for every action; each is assigned once in the constructor and only read
        /// afterwards.
        /// </summary>
        private IGuiaPostulantesRepository guiapostulantesRepository;
        private IPremioRepository PremioRepository;
        private IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private IGuiaRepository GuiaRepository;
        private IUsuariosRepository UsuarioRepository;
        private IEvaluadorPremioRepository EvaluadorPremioRepository;
        private IEquiposRepository EquipoRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private IMemoriaGuiaPostulanteRepository MemoriaGuiaPostulanteRepository;
        private IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        private IEvidenciasRepository EvidenciaRepository;
        private IEjemplosRepository EjemploRepository;
        private ICriteriosRepository CriterioRepository;
        private const int defaultPageSize = 10;

        /// <summary>
        /// Context created with each controller instance; in this class only the three Puntuaciones
        /// helpers use it, to run raw SQL.
        /// </summary>
        EFDbContext db = new EFDbContext();

        public int PageSize = 4;

        /// <summary>
        /// Holds the rows from the last PuntuacionesTotalesSubCriterios call; the actions copy it
        /// into ViewBag right after calling the helper, so the call must come first.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriterios> result;
        /// <summary>
        /// Filled by PuntuacionesTotalesSubCriteriosPostVisita; only IndexPostVisita reads it.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriteriosPostVisita> resultPostVisita;
        /// <summary>
        /// Filled by PuntuacionesTotales and copied into ViewBag.SPpuntuacionCriterio by both index
        /// actions.
        /// </summary>
        public List<sp_CalculoPuntuacion> resultCriterio;

        /// <summary>
        /// Stores each injected repository in its matching field; no other setup runs here.
        /// </summary>
        public GuiaPostulantesPPCpdcaController(IGuiaRepository GuiaRepo, IGuiaPostulantesRepository guiapostulantesRepo, IPremioRepository PremioRepo, IEjemplosRepository ejemploRepository, IInstitucionPostulanteRepository InstitucionPostulanteRepo, IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, ICriteriosRepository criterioRepository, IEvidenciasRepository evidenciaRepository)
        {
            this.guiapostulantesRepository = guiapostulantesRepo;
            this.PremioRepository = PremioRepo;
            this.InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            this.EjemploRepository = ejemploRepository;
            this.GuiaRepository = GuiaRepo;
            this.UsuarioRepository = usuarioRepository;
            this.EvaluadorPremioRepository = evaluadorPremioRepository;
            this.EquipoRepository = equipoRepository;
            this.MemoriaGuiaPostulanteRepository = memoriaGuiaPostulanteRepository;
            this.GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
            this.EvidenciaRepository = evidenciaRepository;
            this.CriterioRepository = criterioRepository;
            this.EquipoEvaluadorRepository = equipoEvaluadorRepository;
        }


        /// <summary>
        /// Lists one institution's guide entries, with three outcomes. JURADO sees the prize's
        /// entries for the institution ordered by CriterioCodigo. A non-aspirant EVALUADOR-EXTERNO
        /// or COORDINADOR-EVALUADOR-EXTERNO also gets scores, team data and totals. Everyone else,
        /// aspirants included, gets the institution's entries without a prize filter. id,
        /// criterioId, subcriterioId, page and Busqueda do not affect the result here.
        /// </summary>
        [Authorize]
        public ActionResult Index(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {
            // The signed-in user's record supplies the Role and Aspirante values that pick the
            // branch below.
            ApplicationUser user = this.UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // The institution's PremioID scopes the entry, evaluator and score queries in every
            // branch below.
            InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
            ViewBag.NombreIp = ip.InstitucionNombre;

            if (user.Role == "JURADO")
            {
                // Left as an unmaterialized query, so it runs when the view enumerates it.
                // CriterioCodigo is a string, so the order is text order: "10" sorts before "2".
                var criteriosInstitucion = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                return View(criteriosInstitucion);
            }
            else
            {
                if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    // Only non-aspirant evaluators get the scoring view; aspirants drop through to
                    // the plain list at the end.
                    if (user.Aspirante == false)
                    {
                        // The user's evaluator row for this prize; its EquipoID picks the team,
                        // and its EvaluadorPremioID filters the user's own scores.
                        EvaluadorPremio evaluador = this.EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == ip.PremioID);
                        Equipos equipo = this.EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                        // The active (Estado true) assignment of that team to this institution;
                        // its AprobacionVisita becomes ViewBag.preliminar.
                        EquipoEvaluador equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.EquipoID == equipo.EquipoID && x.Estado == true);

                        if (ip == null)
                        {
                            return RedirectToAction("Index", "InstitucionPostulante", new { premioId = evaluador.PremioID, mensaje = "Solicitud Inválida", texto = "No se pudo encontrar la insitución seleccionada, ID?", tipo = "error" });
                        }
                        // ViewBag.memoria is true only when a memoria record exists and its file
                        // is under ~/Memorias. It is false when the record exists but the file is
                        // missing, and unset (null in the view) when there is no record.
                        MemoriaGuiaPostulante memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);

                        if (memoria != null)
                        {
                            if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + memoria.RutaMemoria)))
                            {
                                ViewBag.memoria = true;
                            }
                            else
                            {
                                ViewBag.memoria = false;
                            }
                        }
                        // Each helper overwrites its own field, so the ViewBag copy must follow
                        // the matching call.
                        PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                        ViewBag.SPpuntuacionSubCriterio = result;
                        PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                        ViewBag.SPpuntuacionCriterio = resultCriterio;

                        var criteriosInstitucion = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                        // Only active (Estado true) scores entered by the current evaluator for
                        // this institution.
                        List<GuiaPostulantePuntuacion> puntuacionesDelEvaluadorActual = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID && x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                        // Filtered by institution and Estado alone, so it holds every active score
                        // for the institution, whichever evaluator entered it.
                        List<GuiaPostulantePuntuacion> puntuacionesDelEquipo = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                        // Every evaluator row in the same team, materialized so the view can
                        // enumerate it more than once.
                        IEnumerable<EvaluadorPremio> evaluadoresEquipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();

                        ViewBag.puntuacionesPorEvaluadores = puntuacionesDelEquipo;
                        ViewBag.evaluador = evaluador;
                        ViewBag.preliminar = equipoEvaluador.AprobacionVisita;

                        ViewBag.CriterioSeleccionado = criterioSelecionado;
                        ViewBag.premio = this.PremioRepository.GetPremioGetById(ip.PremioID);
                        ViewBag.puntuacion = puntuacionesDelEvaluadorActual;
                        ViewBag.evaluadoresequipo = evaluadoresEquipo;
                        return View(criteriosInstitucion);
                    }
                }
                // The fallback branch sets preliminar to an empty string so the view still finds a
                // value.
                ViewBag.preliminar = "";
                // Filtered by institution only, unlike the other branches, which also match
                // PremioID.
                List<GuiaPostulantes> listCriterios = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
                return View(listCriterios);
            }
        }

        /// <summary>
        /// Same role split as Index, for the post-visit stage. The evaluator branch also loads
        /// post-visit subcriterion totals and the distinct criteria of the entries. It reads
        /// FormularioVisita rather than AprobacionVisita, and matches the team assignment without
        /// an Estado filter.
        /// </summary>
        [Authorize]
        public ActionResult IndexPostVisita(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {
            ApplicationUser user = this.UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

            if (user.Role == "JURADO")
            {
                // The jury branch loads the institution itself, because ip is declared inside each
                // branch here.
                InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                var criteriosInstitucion = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                return View(criteriosInstitucion);
            }
            else
            {
                if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    if (user.Aspirante == false)
                    {
                        // The evaluator branch loads the institution separately, because this ip
                        // is local to the branch.
                        InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                        // Loads all of the user's evaluator rows into memory, then takes the one
                        // for ip's prize. When ip is null the predicate is true for every row, so
                        // the first row is taken; this lets the redirect below return to some
                        // prize. Example: rows for prizes 3 and 5 and ip.PremioID 5 give the
                        // prize-5 row; with ip null the prize-3 row, listed first, is taken.
                        EvaluadorPremio evaluador = this.EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).ToList().FirstOrDefault(x => ip == null || x.PremioID == ip.PremioID);
                        Equipos equipo = this.EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                        // No Estado condition here, so any assignment of the team to the
                        // institution can match, active or not.
                        EquipoEvaluador equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.EquipoID == equipo.EquipoID);

                        if (ip == null)
                        {
                            return RedirectToAction("Index", "InstitucionPostulante", new { premioId = evaluador.PremioID, mensaje = "Solicitud Inválida", texto = "No se pudo encontrar la insitución seleccionada, ID?", tipo = "error" });
                        }
                        MemoriaGuiaPostulante memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);

                        if (memoria != null)
                        {
                            if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + memoria.RutaMemoria)))
                            {
                                ViewBag.memoria = true;
                            }
                            else
                            {
                                ViewBag.memoria = false;
                            }
                        }
                        // Fills result and resultPostVisita; both are copied into ViewBag right
                        // after.
                        PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                        PuntuacionesTotalesSubCriteriosPostVisita(ip.PremioID, ip.InstitucionPostulanteID);
                        ViewBag.SPpuntuacionSubCriterio = result;
                        ViewBag.SPpuntuacionSubCriterioPostVisita = resultPostVisita;
                        // Fills resultCriterio for the criterion-level totals.
                        PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                        ViewBag.SPpuntuacionCriterio = resultCriterio;

                        var criteriosInstitucion = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                        List<GuiaPostulantePuntuacion> puntuacionesDelEvaluadorActual = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID && x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                        List<GuiaPostulantePuntuacion> puntuacionesDelEquipo = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();

                        List<Criterio> criterios = new List<Criterio>();
                        // One lookup per distinct CriterioID. Example: entries with criterion ids
                        // 1, 1 and 2 cause two lookups and two list items. An id with no Criterio
                        // row adds a null item.
                        foreach (var idCriterio in criteriosInstitucion.Select(x => x.CriterioID).Distinct())
                        {
                            criterios.Add(this.CriterioRepository.Criterios.FirstOrDefault(x => x.CriterioID == idCriterio));
                        }

                        ViewBag.criterios = criterios;
                        IEnumerable<EvaluadorPremio> evaluadoresEquipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();


                        ViewBag.puntuacionesPorEvaluadores = puntuacionesDelEquipo;
                        ViewBag.evaluador = evaluador;
                        // Post-visit counterpart of ViewBag.preliminar in Index.
                        ViewBag.postvisita = equipoEvaluador.FormularioVisita;
                        ViewBag.CriterioSeleccionado = criterioSelecionado;
                        ViewBag.premio = this.PremioRepository.GetPremioGetById(ip.PremioID);
                        // In this action only the evaluator branch sets NombreIp; the jury and
                        // fallback branches leave it unset.
                        ViewBag.NombreIp = ip.InstitucionNombre;

                        ViewBag.puntuacion = puntuacionesDelEvaluadorActual;
                        ViewBag.evaluadoresequipo = evaluadoresEquipo;

                        return View(criteriosInstitucion);
                    }
                }
                // Fallback for jurors' peers and aspirants. Unlike Index it sets no preliminar
                // value.
                List<GuiaPostulantes> listCriterios = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
                return View(listCriterios);
            }
        }

        /// <summary>
        /// Renders the _botonEvaluador partial for one evaluator, with its user account, the entry
        /// id and the criterion passed through ViewBag.
        /// </summary>
        public ActionResult botonEvaluar(int evaluadorID, int gpID, string criterioID)
        {
            EvaluadorPremio evaluador = EvaluadorPremioRepository.GetEvaluadorPremioById(evaluadorID);
            ApplicationUser user = UsuarioRepository.GetUsuariosById(evaluador.UsuarioID);
            ViewBag.user = user;
            ViewBag.gpid = gpID;
            ViewBag.criterio = criterioID;
            return PartialView("_botonEvaluador", evaluador);
        }


        /// <summary>
        /// Redirects to the comment form of the entry after the given one, in the same three-key
        /// order used everywhere in this controller. On the last entry the fallback returns the
        /// current entry, so the form reloads in place. Example: order A, B, C; from B the result
        /// is C, and from C it is C again. Index is reached only when the id exists nowhere.
        /// </summary>
        [AllowAnonymous]
        public ActionResult SiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            // ToList materializes the ordered list, so SkipWhile runs in memory. SkipWhile drops
            // entries up to the current one, and Skip(1) drops the current one itself. If the id
            // is not among this institution's entries, every item is skipped, and the repository
            // lookup after ?? finds the entry wherever it belongs.
            GuiaPostulantes returnGuiaPostulante = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList()
                .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? this.guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (returnGuiaPostulante == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado });
            }
            // criterioSeleccionado is set from the target entry's CriterioID, not from the
            // incoming criterioSelecionado.
            return RedirectToAction("GenerarComentarios", new { id = returnGuiaPostulante.EjemploID, guiaPostulanteID = returnGuiaPostulante.GuiaPostulanteID, institucionPostulanteID, criterioSeleccionado = returnGuiaPostulante.CriterioID.ToString() });

        }

        /// <summary>
        /// Same choice of next entry as SiguienteEjemplo, but it returns the URL as a string
        /// instead of redirecting. GuardarAndSiguienteComentariosEvaluadoresJson passes this URL
        /// back to its caller.
        /// </summary>
        public string GuardarAndSiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            GuiaPostulantes returnGuiaPostulante = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList()
                .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? this.guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (returnGuiaPostulante == null)
            {
                return Url.Action("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado });
            }

            return Url.Action("GenerarComentarios", new { id = returnGuiaPostulante.EjemploID, guiaPostulanteID = returnGuiaPostulante.GuiaPostulanteID, institucionPostulanteID, criterioSeleccionado = returnGuiaPostulante.CriterioID.ToString() });

        }

        /// <summary>
        /// Moves to the previous entry by reversing the ordered list and taking the entry after the
        /// current one. Example: A, B, C reversed gives C, B, A; from B the result is A, and from A
        /// it is A again. The fallback searches only this list, so an id outside the institution
        /// leads to Index.
        /// </summary>
        [AllowAnonymous]
        public ActionResult AnteriorEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            List<GuiaPostulantes> guiasPostulantes = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            guiasPostulantes.Reverse();

            GuiaPostulantes returnGuiaPostulante = guiasPostulantes.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? guiasPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (returnGuiaPostulante == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado });
            }
            return RedirectToAction("GenerarComentarios", new { id = returnGuiaPostulante.EjemploID, guiaPostulanteID = returnGuiaPostulante.GuiaPostulanteID, institucionPostulanteID, criterioSeleccionado = returnGuiaPostulante.CriterioID.ToString() });
        }

        /// <summary>
        /// Builds the comment form for one entry. The current user's evaluator row for the entry's
        /// prize decides whether saved text is shown. The same ordering as the navigation actions
        /// sets the ViewBag.siguiente and ViewBag.anterior flags, which are false at the ends of
        /// the list.
        /// </summary>
        public ActionResult GenerarComentarios(int id, int guiaPostulanteID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
            // The institution is read before anything else and its name is shown on the form.
            ViewBag.ipNombre = ip.InstitucionNombre;

            GuiaPostulantes gp = this.guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            // Matched by user and the entry's prize; when no row matches, the blank model keeps
            // the default EvaluadorID.
            EvaluadorPremio evaluador = this.EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == gp.PremioID);
            ComentariosEvaluadoresViewModel comentario = new ComentariosEvaluadoresViewModel();

            if (evaluador != null)
            {
                comentario.EvaluadorID = evaluador.EvaluadorPremioID;
            }

            comentario.EjemploID = id;
            comentario.GuiaPostulanteID = guiaPostulanteID;
            comentario.PremioID = gp.PremioID;

            // One ordered list serves both neighbour checks. The next entry is found first, then
            // Reverse flips the list in place so the same SkipWhile finds the previous one.
            // Swapping these steps would swap the two flags.
            List<GuiaPostulantes> ordenLst = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();

            GuiaPostulantes returnGuiaPostulanteSiguiente = ordenLst.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();
            ordenLst.Reverse();
            GuiaPostulantes returnGuiaPostulanteAnterior = ordenLst.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

            if (returnGuiaPostulanteSiguiente != null)
            {
                ViewBag.siguiente = true;
            }
            else
            {
                ViewBag.siguiente = false;
            }

            if (returnGuiaPostulanteAnterior != null)
            {
                ViewBag.anterior = true;
            }
            else
            {
                ViewBag.anterior = false;
            }

            // Only this entry's evidence with Estado null, newest FechaAgregada first.
            List<Evidencia> evidencias = this.EvidenciaRepository.Evidencias
               .Where(x => x.GuiaPostulanteID == gp.GuiaPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada).ToList();

            ViewBag.evidencias = evidencias;
            ViewBag.criterioSeleccionado = criterioSeleccionado;
            ViewBag.ejemplo = gp;
            ViewBag.ipID = InstitucionPostulanteID;

            // An empty Comentario means no evaluator has saved anything yet, so the blank model
            // with the ids set above is shown.
            if (String.IsNullOrEmpty(gp.Comentario))
            {
                return View("ComentariosEvaluador", comentario);
            }
            else
            {
                // Comentario holds a JSON array with one ComentariosEvaluadoresViewModel per
                // evaluator who has saved text for this entry.
                List<ComentariosEvaluadoresViewModel> comentarioList = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);
                if (evaluador != null)
                {
                    // The evaluator's own saved element becomes the model, so the form reopens
                    // with their text. Other evaluators' elements are never shown here.
                    ComentariosEvaluadoresViewModel modelComentario = comentarioList.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);
                    if (modelComentario == null)
                    {
                        return View("ComentariosEvaluador", comentario);
                    }

                    return View("ComentariosEvaluador", modelComentario);
                }

                // A user with no evaluator row for this prize always gets the blank model, even
                // when comments exist.
                return View("ComentariosEvaluador", comentario);
            }
        }

        /// <summary>
        /// Opens the first entry of a subcriterion for an institution, in the three-key order, and
        /// forwards criterioSeleccionado unchanged.
        /// </summary>
        public ActionResult IniciarEvaluacion(int subCriterioID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            GuiaPostulantes guia = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == subCriterioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).FirstOrDefault();
            return RedirectToAction("GenerarComentarios", new { id = guia.EjemploID, guiaPostulanteID = guia.GuiaPostulanteID, InstitucionPostulanteID, criterioSeleccionado });
        }

        /// <summary>
        /// Adds or updates the current evaluator's element in the entry's Comentario JSON, then
        /// saves the entry. It returns false, without touching anything, when the request is not
        /// authenticated. InstitucionPostulanteID plays no part in the result.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public bool GuardarComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID)
        {
            if (User.Identity.IsAuthenticated)
            {
                List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();
                List<ComentariosEvaluadoresViewModel> comentariosInterno = new List<ComentariosEvaluadoresViewModel>();
                string JsonComentario = "";
                // The target entry is taken from the posted model's GuiaPostulanteID.
                GuiaPostulantes gp = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);

                if (!String.IsNullOrEmpty(gp.Comentario))
                {
                    ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                    // The signed-in user's evaluator row for the entry's prize; its
                    // EvaluadorPremioID is the key for finding their element.
                    EvaluadorPremio evaluador = this.EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == gp.PremioID);
                    comentariosInterno = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);
                    // Matches on the evaluator id from the database, not on the EvaluadorID posted
                    // in the model.
                    ComentariosEvaluadoresViewModel existingComentario = comentariosInterno.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);

                    if (existingComentario != null)
                    {
                        // The element is removed and added again after its fields are updated,
                        // which moves it to the end of the array. Example: [e1, e2] becomes [e2,
                        // e1] when e1 saves. Properties not copied below keep their stored values.
                        comentariosInterno.Remove(existingComentario);
                        existingComentario.EvaluadorID = evaluador.EvaluadorPremioID;
                        existingComentario.EjemploID = model.EjemploID;
                        existingComentario.GuiaPostulanteID = model.GuiaPostulanteID;
                        existingComentario.Fortalezas = model.Fortalezas;
                        existingComentario.InformRetorno = model.InformRetorno;
                        existingComentario.PuntoDeVista = model.PuntoDeVista;
                        comentariosInterno.Add(existingComentario);
                    }
                    else
                    {
                        // A new element keeps every posted value, including the EvaluadorID sent
                        // by the form.
                        comentariosInterno.Add(model);
                    }
                    JsonComentario = JsonConvert.SerializeObject(comentariosInterno);
                }
                else
                {
                    // First comment on this entry: the array starts with the posted model alone.
                    comentarios.Add(model);
                    JsonComentario = JsonConvert.SerializeObject(comentarios);
                }

                gp.Comentario = JsonComentario;
                // Persists the whole entry, including the rewritten Comentario, under the current
                // user's id.
                guiapostulantesRepository.GuardarGuiaPostulante(gp, User.Identity.GetUserId());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same add-or-update as GuardarComentariosEvaluadoresJson, guarded by Authorize instead of
        /// an IsAuthenticated check. Afterwards it returns the URL of the next entry's form, so the
        /// caller can save and move on in one request.
        /// </summary>
        [HttpPost]
        [Authorize]
        public string GuardarAndSiguienteComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();
            List<ComentariosEvaluadoresViewModel> comentariosInterno = new List<ComentariosEvaluadoresViewModel>();
            string JsonComentario = "";
            GuiaPostulantes gp = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);

            if (!String.IsNullOrEmpty(gp.Comentario))
            {
                ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                EvaluadorPremio evaluador = this.EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == gp.PremioID);
                comentariosInterno = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);
                ComentariosEvaluadoresViewModel existingComentario = comentariosInterno.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);

                if (existingComentario != null)
                {
                    comentariosInterno.Remove(existingComentario);
                    existingComentario.EvaluadorID = evaluador.EvaluadorPremioID;
                    existingComentario.EjemploID = model.EjemploID;
                    existingComentario.GuiaPostulanteID = model.GuiaPostulanteID;
                    existingComentario.Fortalezas = model.Fortalezas;
                    existingComentario.InformRetorno = model.InformRetorno;
                    existingComentario.PuntoDeVista = model.PuntoDeVista;
                    comentariosInterno.Add(existingComentario);
                }
                else
                {
                    comentariosInterno.Add(model);
                }
                JsonComentario = JsonConvert.SerializeObject(comentariosInterno);
            }
            else
            {
                comentarios.Add(model);
                JsonComentario = JsonConvert.SerializeObject(comentarios);
            }

            gp.Comentario = JsonComentario;
            guiapostulantesRepository.GuardarGuiaPostulante(gp, User.Identity.GetUserId());

            // Uses the stored entry's InstitucionPostulanteID, not the parameter, to build the
            // ordered list for the next entry.
            return GuardarAndSiguienteEjemplo(model.GuiaPostulanteID, gp.InstitucionPostulanteID, criterioSeleccionado);
        }

        /// <summary>
        /// Finds the institution's postulation by its InstitucionID rather than by
        /// InstitucionPostulanteID, taking the first match, and renders the Index view. The entries
        /// come unordered and no ViewBag values are set.
        /// </summary>
        public ViewResult GuiaInstitucion(int InstitucionPublicaID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda)
        {
            InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == InstitucionPublicaID);

            var gps = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == ip.InstitucionPostulanteID);

            return View("Index", gps);
        }

        /// <summary>
        /// Renders the _editarEjemplo partial for one entry, with every Estado-null evidence of the
        /// entry's institution, newest first. GenerarComentarios, by contrast, shows only the
        /// entry's own evidence.
        /// </summary>
        public ActionResult EditarEjemplo(int id, int guiaPostulanteID)
        {
            GuiaPostulantes ejemplo = this.guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            List<Evidencia> evidencias = this.EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == ejemplo.InstitucionPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada).ToList();
            ViewBag.evidencias = evidencias;

            return PartialView("_editarEjemplo", ejemplo);
        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this action, so values
        /// containing markup are accepted. The action collects the comments written by the score's
        /// evaluator on every entry of the same subcriterion and institution, then picks the view
        /// from vista.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult puntuarSubCriterio(int GuiaPostulantePuntuacionID, string criterioID, string vista, string mensaje = "", string texto = "", string tipo = "")
        {
            GuiaPostulantePuntuacion gpp = this.GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.FirstOrDefault(x => x.GuiaPostulantePuntuacionID == GuiaPostulantePuntuacionID);
            // Not materialized: the foreach and each FirstOrDefault below send their own query.
            var guiaPostulantes = this.guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == gpp.SubCriterioID && x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);

            InstitucionPostulante ip = this.InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);

            List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();

            foreach (var guiaPostulante in guiaPostulantes)
            {
                if (!string.IsNullOrEmpty(guiaPostulante.Comentario))
                {
                    // Keeps only the elements written by the evaluator who owns this score. Each
                    // element is given its entry's Ejemplo so the view can show which example the
                    // comment belongs to.
                    foreach (ComentariosEvaluadoresViewModel comentario in JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(guiaPostulante.Comentario).Where(x => x.EvaluadorID == gpp.EvaluadorID))
                    {
                        comentario.Ejemplo = guiaPostulante.Ejemplo;
                        comentarios.Add(comentario);
                    }
                }
            }

            // criterioID may carry either a criterion code or a numeric id. The code match is
            // tried first, and the id text is tried only when the code match finds nothing.
            // Example: "7" first matches CriterioCodigo "7"; failing that, it matches CriterioID
            // 7.
            ViewBag.criterio = guiaPostulantes.FirstOrDefault(x => x.CriterioCodigo == criterioID);

            if (ViewBag.criterio == null)
            {
                ViewBag.criterio = guiaPostulantes.FirstOrDefault(x => x.CriterioID.ToString() == criterioID);
            }

            ViewBag.comentarios = comentarios;

            var notificacion = new Mensajes
            {
                mensaje = mensaje,
                texto = texto,
                tipo = tipo,
            };

            ViewBag.mensaje = notificacion;
            ViewBag.NombreIp = ip.InstitucionNombre;
            // Case-sensitive comparison: only the exact text "POST" selects the post-visit view;
            // any other value, null included, gets PuntuarSubCriterio.
            if (vista == "POST")
            {
                return View("PuntuarSubCriterioPostVisita", gpp);
            }
            else
            {
                return View("PuntuarSubCriterio", gpp);
            }
        }

        /// <summary>
        /// Streams one evidence file inline. Path.GetFileName keeps only the file name from the
        /// stored path, so the file is looked up directly under ~/Evidencias/.
        /// </summary>
        [HttpGet]
        public ActionResult VerEvidencia(int id)
        {
            string file = Path.GetFileName(this.EvidenciaRepository.GetEvidenciaById(id).RutaEvidencia);

            string filePath = Server.MapPath("~/Evidencias/");
            string pathToFile = filePath + file;

            if (System.IO.File.Exists(filePath + file))
            {
                string extension = Path.GetExtension(file);
                extension = extension.ToLower();

                // Only .jpg and .png, compared in lower case, are sent as image/jpeg; every other
                // existing file is sent as application/pdf.
                if (extension == ".jpg" || extension == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + file);
                    return File(pathToFile, "image/jpeg");
                }
                else
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + file);
                    return File(pathToFile, "application/pdf");
                }
            }
            // A missing file renders NoExiste with the error flag set.
            ViewBag.error = true;
            return View("NoExiste");
        }

        /// <summary>
        /// Streams the institution's latest memoria, meaning the Estado-null record with the newest
        /// UltimaActualizacion, inline as a PDF. NoExiste is shown when there is no record, no
        /// institution or no file.
        /// </summary>
        public ActionResult VerMemoria(int InstitucionPostulanteID)
        {
            MemoriaGuiaPostulante memoria = this.MemoriaGuiaPostulanteRepository.Memorias.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == null).OrderByDescending(x => x.UltimaActualizacion).FirstOrDefault();
            if (memoria == null)
            {
                return View("NoExiste");
            }
            InstitucionPostulante ip = this.InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);

            if (ip == null)
            {
                return View("NoExiste");
            }
            if (memoria != null)
            {
                string filePath = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);

                if (System.IO.File.Exists(filePath))
                {
                    string file = Path.GetFileName(filePath);
                    Response.AddHeader("Content-Disposition", "inline; filename=" + file);
                    return File(filePath, "application/pdf");
                }
                else
                {
                    // The error flag is set only when a record exists but its file is missing. The
                    // earlier NoExiste returns leave the flag unset.
                    ViewBag.error = true;
                }
            }
            return View("NoExiste");
        }

        // GET: GuiaPostulantes/EditarGuiaPostulante/5
        public ViewResult EditarGuiaPostulante(int id)
        {
            // aqui llega el codigo del postulante
            GuiaPostulantes guiapostulantes = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(p => p.GuiaPostulanteID == id);
            // Both date fields show the current server time, not values stored on the entry.
            ViewBag.FechaCreada = System.DateTime.Now.ToString();
            ViewBag.FechaModificada = System.DateTime.Now.ToString();
            // Each drop-down is built with the entry's current value preselected.
            this.PoblarGuiasDropDownList(guiapostulantes.GuiaID);
            this.PoblarPremioDropDownList(guiapostulantes.PremioID);
            this.PoblarEjemploDropDownList(guiapostulantes.EjemploID);
            this.PoblarEquipoPostulacionesDropDownList(guiapostulantes.EquipoEvaluadorID);
            this.PoblarPremioPersonaDropDownList(guiapostulantes.PremioPersonaID);
            return View(guiapostulantes);
        }


        /// <summary>
        /// Saves an edited entry after checking any uploaded evidence. Files pass with a size from
        /// 1 to 3,999,999 bytes and an allowed extension. Each passing file is saved under
        /// ~/Evidencias/&lt;InstitucionNombre&gt;/ with a GUID prefix. Any rejected file sends the
        /// form back with messages, and the entry is then not saved.
        /// </summary>
        [HttpPost]
        public ActionResult EditarGuiaPostulante(GuiaPostulantes guiapostulante, List<HttpPostedFileBase> Evidencias)
        {
            if (ModelState.IsValid)
            {
                string filePath = string.Empty;

                // The institution gives the upload folder name and, after saving, the
                // InstitucionID for the redirect.
                InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(guiapostulante.InstitucionPostulanteID);

                if (Evidencias != null)
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var evidencia in Evidencias)
                        {

                            if (evidencia != null)
                            {
                                int fileSize = evidencia.ContentLength;
                                // Both bounds are strict. Example: 3,999,999 bytes passes, while
                                // 4,000,000 bytes and an empty file both get the size message.
                                if (evidencia != null && fileSize < 4000000 && fileSize > 0)
                                {
                                    FilePath file = new FilePath();
                                    file.FileName = Path.GetFileName(evidencia.FileName);
                                    file.Extension = Path.GetExtension(evidencia.FileName);
                                    string extension = System.IO.Path.GetExtension(evidencia.FileName);

                                    // Upper-casing the extension makes the check case-insensitive,
                                    // so "report.Pdf" passes.
                                    if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG" || extension.ToUpper() == ".DOC" || extension.ToUpper() == ".DOCX" || extension.ToUpper() == ".PDF" || extension.ToUpper() == ".MP4" || extension.ToUpper() == ".MEPG-4")
                                    {
                                        var directoryPath = Server.MapPath("~/Evidencias/" + ip.InstitucionNombre);
                                        System.IO.Directory.CreateDirectory(directoryPath);

                                        // The GUID prefix keeps two uploads with the same name
                                        // from overwriting each other.
                                        filePath = Path.Combine(directoryPath + "/" + Guid.NewGuid().ToString() + "_" + file.FileName);
                                        // Overwritten for each accepted file, so after the loop
                                        // Evidencia holds the full server path of the last
                                        // accepted upload.
                                        guiapostulante.Evidencia = filePath;

                                        evidencia.SaveAs(filePath);
                                    }
                                    else
                                    {
                                        sb.AppendLine(String.Format("El tipo de archivo seleccionado no es valido. Nombre de Archivo {0}.", evidencia.FileName));

                                    }
                                }
                                else
                                {
                                    sb.AppendLine(String.Format("El archivo {0}, tiene un tamano mayor a lo permitido.", evidencia.FileName));
                                }
                            }
                        }
                        // Any collected message goes to TempData, and the form is rebuilt with its
                        // drop-downs. The entry is not saved in this case.
                        if (sb.Length > 0)
                        {
                            TempData["message"] = sb.ToString();
                            this.PoblarGuiasDropDownList(guiapostulante.GuiaID);
                            this.PoblarPremioDropDownList(guiapostulante.PremioID);
                            this.PoblarEjemploDropDownList(guiapostulante.EjemploID);
                            this.PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                            this.PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                            return View(guiapostulante);
                        }
                    }
                    catch (DataException)
                    {
                        ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                        this.PoblarGuiasDropDownList(guiapostulante.GuiaID);
                        this.PoblarPremioDropDownList(guiapostulante.PremioID);
                        this.PoblarEjemploDropDownList(guiapostulante.EjemploID);
                        this.PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                        this.PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                        TempData["message"] = string.Format("El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                        return View(guiapostulante);
                    }
                /*Guardar el registro en la base de datos*/

                guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());

                // The success message goes through TempData, so the GuiaInstitucion page reached
                // by the redirect can show it.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiapostulante.GuiaPostulanteID);
                return RedirectToAction("GuiaInstitucion", new { InstitucionPublicaID = ip.InstitucionID });
            }
            else
            {
                // Invalid model state: the form is rebuilt with the posted values preselected, and
                // nothing is saved.
                this.PoblarGuiasDropDownList(guiapostulante.GuiaID);
                this.PoblarPremioDropDownList(guiapostulante.PremioID);
                this.PoblarEjemploDropDownList(guiapostulante.EjemploID);
                this.PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                this.PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(guiapostulante);
            }
        }

        /// <summary>
        /// Reuses the edit view with a new, empty entity and no preselected drop-down values, so
        /// the POST action handles both create and edit.
        /// </summary>
        public ViewResult CrearGuiaPostulante()
        {
            this.PoblarGuiasDropDownList();
            this.PoblarPremioDropDownList();
            this.PoblarEjemploDropDownList();
            this.PoblarEquipoPostulacionesDropDownList();
            this.PoblarPremioPersonaDropDownList();

            ViewBag.FechaCreada = System.DateTime.Now.ToString();
            ViewBag.FechaModificada = System.DateTime.Now.ToString();
            return View("EditarGuiaPostulante", new GuiaPostulantes());
        }

        /// <summary>
        /// Each Poblar helper builds a SelectList of active (Estado true) rows into a ViewBag key.
        /// The optional argument marks the preselected value; null selects nothing.
        /// </summary>
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            var guiasQuery = from e in guiapostulantesRepository.Guia
                             where e.Estado == true
                             orderby e.Descripcion
                             select e;
            // Guides are ordered by Descripcion, which is also the text shown.
            ViewBag.GuiaID = new SelectList(guiasQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }
        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var premiosQuery = from e in guiapostulantesRepository.Premio
                               where e.Estado == true
                               orderby e.Descripcion
                               select e;
            // Active prizes ordered and labelled by Descripcion.
            ViewBag.PremioID = new SelectList(premiosQuery, "PremioID", "Descripcion", premioSeleccionado);
        }
        private void PoblarEjemploDropDownList(object ejemploSeleccionado = null)
        {
            var ejemplosQuery = from e in guiapostulantesRepository.Ejemplos
                                where e.Estado == true
                                orderby e.Descripcion
                                select e;
            // Active examples ordered and labelled by Descripcion.
            ViewBag.EjemploID = new SelectList(ejemplosQuery, "EjemploID", "Descripcion", ejemploSeleccionado);
        }
        private void PoblarEquipoPostulacionesDropDownList(object EquipoEvaluadorSeleccionado = null)
        {
            var equipoQuery = from e in guiapostulantesRepository.EquipoEvaluador
                              where e.Estado == true
                              orderby e.EquipoEvaluadorID
                              select e;
            // The value and the text are both EquipoEvaluadorID, so the list shows ids, in id
            // order.
            ViewBag.EquipoPostulacionesID = new SelectList(equipoQuery, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoEvaluadorSeleccionado);
        }
        private void PoblarPremioPersonaDropDownList(object premioPersonaSeleccionado = null)
        {
            var premioPersonaQuery = from e in guiapostulantesRepository.PremioPersonas
                                     where e.Estado == true
                                     orderby e.PremioPersonaID
                                     select e;
            // Same pattern: ids are both the value and the text, in id order.
            ViewBag.PremioPersonaID = new SelectList(premioPersonaQuery, "PremioPersonaID", "PremioPersonaID", premioPersonaSeleccionado);
        }

        /// <summary>
        /// Runs the raw SQL command with the prize and institution ids as named parameters rather
        /// than text pasted into the command. ToList materializes the rows before they are stored
        /// in resultCriterio.
        /// </summary>
        private void PuntuacionesTotales(int premioId, int institucionId)
        {
            NpgsqlParameter param1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter param2 = new NpgsqlParameter("@institucionid", institucionId);
            resultCriterio = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", param1, param2).ToList();
        }

        /// <summary>
        /// Same call shape as PuntuacionesTotales; the rows are stored in result.
        /// </summary>
        private void PuntuacionesTotalesSubCriterios(int premioId, int institucionId)
        {
            NpgsqlParameter param1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter param2 = new NpgsqlParameter("@institucionid", institucionId);
            result = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("EXEC sp_CalcularPuntuacionSubCriterios @premioID, @institucionid", param1, param2).ToList();
        }

        /// <summary>
        /// Same call shape again; the rows are stored in resultPostVisita, which only
        /// IndexPostVisita reads.
        /// </summary>
        private void PuntuacionesTotalesSubCriteriosPostVisita(int premioId, int institucionId)
        {
            NpgsqlParameter param1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter param2 = new NpgsqlParameter("@institucionid", institucionId);
            resultPostVisita = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriteriosPostVisita>("EXEC sp_CalcularPuntuacionSubCriteriosPostVisita @premioID, @institucionid", param1, param2).ToList();
        }
    }
}
