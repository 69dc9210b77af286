/*
 * Serves the pages where evaluators work through an applicant institution's guide entries, which
 * are examples grouped by criterion and subcriterion. Evaluators write their own comments on each
 * entry, step between entries, score subcriteria and open uploaded evidence and report files.
 * Index and IndexPostVisita branch on the signed-in user's role and chain evaluator, team and
 * team-assignment lookups. They call private score helpers that fill the public result fields,
 * then copy those fields into ViewBag, so each helper must run before its field is read. Comments
 * for one entry live in its Comentario field as a JSON array with one element per evaluator;
 * GenerarComentarios and puntuarSubCriterio read it, and the two save actions rewrite it.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.WebUI.Models;
using System.Data.Entity;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// MVC controller whose thirteen repositories arrive through the constructor; it also owns its
    /// own EFDbContext for the stored procedure calls.
    /// </summary>
    public class GuiaPostulantesController : Controller
    {
        /// <summary>
        /// Score rows written by PuntuacionesTotalesSubCriterios. They are null until that helper
        /// runs on this controller instance, and each call replaces the previous list.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriterios> result;
        /// <summary>
        /// Post-visit subcriterion score rows, written only by
        /// PuntuacionesTotalesSubCriteriosPostVisita, which only IndexPostVisita calls.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriteriosPostVisita> resultPostVisita;
        /// <summary>
        /// Per-criterion score rows written by PuntuacionesTotales; both Index actions copy it into
        /// ViewBag right after the call.
        /// </summary>
        public List<sp_CalculoPuntuacion> resultCriterio;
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
        /// <summary>
        /// Used only through Database.SqlQuery in the three score helpers at the end of the class;
        /// every repository query goes through the injected repositories instead.
        /// </summary>
        private EFDbContext db = new EFDbContext();
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        /// <summary>
        /// Stores each injected repository in its field and does no other work, so every action
        /// depends on these having been supplied.
        /// </summary>
        public GuiaPostulantesController(IGuiaRepository GuiaRepo, IGuiaPostulantesRepository guiapostulantesRepo, IPremioRepository PremioRepo, IEjemplosRepository ejemploRepository, IInstitucionPostulanteRepository InstitucionPostulanteRepo, 
            IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository,
            IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, ICriteriosRepository criterioRepository, IEvidenciasRepository evidenciaRepository)
        {
            guiapostulantesRepository = guiapostulantesRepo;
            PremioRepository = PremioRepo;
            InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            EjemploRepository = ejemploRepository;
            GuiaRepository = GuiaRepo;
            UsuarioRepository = usuarioRepository;
            EvaluadorPremioRepository = evaluadorPremioRepository;
            EquipoRepository = equipoRepository;
            MemoriaGuiaPostulanteRepository = memoriaGuiaPostulanteRepository;
            GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
            EvidenciaRepository = evidenciaRepository;
            CriterioRepository = criterioRepository;
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
        }
        // GET: GuiaPostulantes
        [Authorize]
        public ActionResult Index(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {
            // The user record comes from the Identity user id. The id, criterioId, subcriterioId,
            // page and Busqueda parameters are accepted but never read in this action.
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // Resolves the applicant institution, whose PremioID scopes the entry list and the
            // evaluator lookup below.
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);

            ViewBag.NombreIp = ip.InstitucionNombre;
            // Jury members get a read-only list of the institution's entries for its premio,
            // sorted by criterion code, with none of the score data in ViewBag.
            if (user.Role == "JURADO")
            {
                var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                return View(list);
            }
            // External evaluators and their coordinators get the scoring view only when not
            // flagged Aspirante; aspirants and all other roles fall through to the plain list at
            // the end.
            if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                if (!user.Aspirante)
                {
                    // The chain is premio membership for this user, then that membership's team,
                    // then the team's active (Estado true) assignment to this institution. Each
                    // step dereferences the previous result.
                    var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == ip.PremioID);
                    var equipo = EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                    var equipoevaluador= EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.EquipoID == equipo.EquipoID && x.Estado == true);
                    // Sends the user back to the institution list, passing message fields that the
                    // target page shows as an error notice.
                    if (ip == null)
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new { premioid = evaluador.PremioID, mensaje = "Solicitud Inválida", texto = "No se pudo encontrar la insitución seleccionada, ID?", tipo = "error" });
                    }

                    // ViewBag.memoria is set to true or false only when a memoria record exists.
                    // With no record it is never assigned, so the view sees no value at all.
                    var mem = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);
                    if (mem != null)
                    {
                        // The stored RutaMemoria is a path relative to the ~/Memorias folder, and
                        // only the file's presence on disk decides the flag.
                        if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + mem.RutaMemoria)))
                        {
                            ViewBag.memoria = true;
                        }
                        else
                        {
                            ViewBag.memoria = false;
                        }
                    }
                    // Each helper overwrites its field, so the ViewBag copy has to follow its own
                    // call; swapping the order would hand the view null or stale rows.
                    PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionSubCriterio = result;
                    PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionCriterio = resultCriterio;
                    var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                    // Two score sets are loaded. The first holds this evaluator's active rows,
                    // which drive the user's own inputs; the second holds every evaluator's active
                    // rows for the institution, for comparison.
                    var guiaPostulantePuntuacion = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID && x.InstitucionPostulanteID== InstitucionPostulanteID && x.Estado == true).ToList();
                    var guiaPostulantePuntuacionEvaluadores = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                    // The team roster is filtered only by EquipoID, so it holds every evaluator
                    // record that carries this team id.
                    var evaluadoresEquipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();
                    ViewBag.puntuacionesPorEvaluadores = guiaPostulantePuntuacionEvaluadores;
                    ViewBag.evaluador = evaluador;
                    // The team assignment's AprobacionVisita flag tells the view whether the visit
                    // stage has been approved.
                    ViewBag.preliminar = equipoevaluador.AprobacionVisita;
                    ViewBag.CriterioSeleccionado = criterioSelecionado;
                    ViewBag.premio = PremioRepository.GetPremioGetById(ip.PremioID);
                    ViewBag.puntuacion = guiaPostulantePuntuacion;
                    ViewBag.evaluadoresequipo = evaluadoresEquipo;

                    return View(list);
                }
            }
            // Fallback for aspirants and every other role. ViewBag.preliminar gets an empty string
            // so the view still finds a value, and the list is filtered by institution only, not
            // by premio.
            ViewBag.preliminar = "";
            var q = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
            return View(q);
        }     
        
        [Authorize]
        public ActionResult IndexPostVisita(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {

            // Mirrors Index for the post-visit stage. Differences: ip is loaded inside each
            // branch, the team assignment has no Estado filter, the view receives FormularioVisita
            // instead of AprobacionVisita, and post-visit subcriterion scores plus a criterion
            // list are added.
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            if (user.Role == "JURADO")
            {
                var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                return View(list);
            }
            if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                if (!user.Aspirante)
                {
                    var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                    // The user's evaluator rows are loaded into memory first, then filtered by
                    // premio. When ip is null the first row is taken whatever its premio, so the
                    // redirect below can still read a PremioID.
                    var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).ToList().FirstOrDefault(x => ip == null || x.PremioID == ip.PremioID);
                    var equipo = EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                    var equipoevaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.EquipoID == equipo.EquipoID);
                    if (ip == null)
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new { premioid = evaluador.PremioID, mensaje = "Solicitud Inválida", texto = "No se pudo encontrar la insitución seleccionada, ID?", tipo = "error" });
                    }

                    var mem = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);
                    if (mem != null)
                    {
                        if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + mem.RutaMemoria)))
                        {
                            ViewBag.memoria = true;
                        }
                        else
                        {
                            ViewBag.memoria = false;
                        }
                    }
                    // Both subcriterion helpers run before either ViewBag copy because each one
                    // writes its own separate field.
                    PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                    PuntuacionesTotalesSubCriteriosPostVisita(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionSubCriterio = result;
                    ViewBag.SPpuntuacionSubCriterioPostVisita = resultPostVisita;
                    PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionCriterio = resultCriterio;
                    var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);

                    var guiaPostulantePuntuacion = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID && x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                    var guiaPostulantePuntuacionevaluadores = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();
                    List<Criterio> criterios = new List<Criterio>();
                     // Adds one Criterio per distinct CriterioID among the sorted entries. If a
                     // CriterioID has no matching criterion row, a null element is added for it.
                     foreach (int i in list.Select(x=>x.CriterioID).Distinct()) 
                     { 
                           criterios.Add(CriterioRepository.Criterios.FirstOrDefault(x=>x.CriterioID ==i)); 
                     }
                        ViewBag.criterios = criterios;
                    var evaluadoresEquipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();
                    ViewBag.puntuacionesPorEvaluadores = guiaPostulantePuntuacionevaluadores;
                    ViewBag.evaluador = evaluador;
                    // The team assignment's FormularioVisita value decides whether the view shows
                    // the post-visit form as available.
                    ViewBag.postvisita = equipoevaluador.FormularioVisita;
                    ViewBag.CriterioSeleccionado = criterioSelecionado;
                    ViewBag.premio = PremioRepository.GetPremioGetById(ip.PremioID);
                    ViewBag.NombreIp = ip.InstitucionNombre;
                    ViewBag.puntuacion = guiaPostulantePuntuacion;
                    ViewBag.evaluadoresequipo = evaluadoresEquipo;
                    return View(list);
                }
            }
            {
                // Fallback list for aspirants and other roles, filtered by institution only and
                // materialized before rendering.
                var q = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
                return View(q);
            }
        }  
        public ActionResult botonEvaluar(int evaluadorID, int gpID, string criterioID)
        {
            // Renders the partial for one evaluator's button. The evaluator's user record goes to
            // ViewBag, and the gp id and criterion pass through unchanged so the partial can build
            // its links.
            var evaluador = EvaluadorPremioRepository.GetEvaluadorPremioById(evaluadorID);
            var user = UsuarioRepository.GetUsuariosById(evaluador.UsuarioID);
            ViewBag.user = user;
            ViewBag.gpid = gpID;
            ViewBag.criterio = criterioID;
            return PartialView("_botonEvaluador", evaluador);
        }
        [AllowAnonymous]
        public ActionResult SiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            // This ordering by criterion, subcriterion and example code is shared with
            // GuardarAndSiguienteEjemplo, AnteriorEjemplo, GenerarComentarios and
            // IniciarEvaluacion. It must stay identical in all of them, or the next and previous
            // flags shown on a page would disagree with where the buttons go.
            var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            // SkipWhile drops entries up to the current id and Skip(1) drops the current one, so
            // FirstOrDefault yields the following entry. At the last entry nothing follows, and
            // the ?? falls back to the current entry. Example: order 5, 8, 3; current 8 gives 3;
            // current 3 gives 3 again.
            var next = list.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? list.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            // Because of the fallback above, next is null only when guiaPostulanteID is not among
            // this institution's entries.
            if (next == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }
            // The route key is spelled criterioSeleccionado here but criterioSelecionado in the
            // Index redirect; each spelling matches the target action's parameter name. The value
            // forwarded is the next entry's CriterioID, not the incoming selection.
            return RedirectToAction("GenerarComentarios", new { id = next.EjemploID, guiaPostulanteID = next.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSeleccionado = next.CriterioID.ToString() });

        }
        /// <summary>
        /// Same stepping rule as SiguienteEjemplo, but it returns the URL as a string so an AJAX
        /// caller can navigate itself. GuardarAndSiguienteComentariosEvaluadoresJson relies on
        /// this.
        /// </summary>
        public string GuardarAndSiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            var next = list.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? list.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            if (next == null)
            {
                return Url.Action("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }
            return Url.Action("GenerarComentarios", new { id = next.EjemploID, guiaPostulanteID = next.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSeleccionado = next.CriterioID.ToString() });
        }
        [AllowAnonymous]
        public ActionResult AnteriorEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            // Reversing the sorted list in place lets the same skip logic find the previous entry.
            // At the first entry the fallback keeps the user on the current one.
            list.Reverse();
            var next = list.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault() ?? list.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            if (next == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }
            return RedirectToAction("GenerarComentarios", new { id = next.EjemploID, guiaPostulanteID = next.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSeleccionado = next.CriterioID.ToString() });
        }
        public ActionResult GenerarComentarios(int id, int guiaPostulanteID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            // Builds the comment page for one entry. A blank view model carries the current user's
            // evaluator id, and if the stored JSON already holds that evaluator's comment, that
            // comment is shown instead.
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
            ViewBag.ipNombre = ip.InstitucionNombre;
            var gp = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            // The evaluator is matched on user and the entry's premio. It may be null for a user
            // who is not an evaluator in that premio, in which case ce.EvaluadorID keeps its
            // default.
            var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == gp.PremioID);
            ComentariosEvaluadoresViewModel ce = new ComentariosEvaluadoresViewModel();
            if (evaluador != null)
            {
                ce.EvaluadorID = evaluador.EvaluadorPremioID;
            }
            ce.EjemploID = id;
            ce.GuiaPostulanteID = guiaPostulanteID;
            ce.PremioID = gp.PremioID;

            var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            // next must be computed before Reverse, because Reverse mutates the list in place.
            // Swapped, both lookups would search in the same direction.
            var next = list.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();
            list.Reverse();
            var previous = list.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();
            // Unlike the navigation actions there is no fallback here. At the last entry siguiente
            // is false, and at the first entry anterior is false.
            if (next != null)
            {
                ViewBag.siguiente = true;
            }
            else
            {
                ViewBag.siguiente = false;
            }
            if (previous != null)
            {
                ViewBag.anterior = true;
            }
            else
            {
                ViewBag.anterior = false;
            }
            // Evidence rows attached to this entry whose Estado is null, newest FechaAgregada
            // first.
            var evidencias = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == gp.GuiaPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada).ToList();
            ViewBag.evidencias = evidencias;
            ViewBag.criterioSeleccionado = criterioSeleccionado;
            ViewBag.ejemplo = gp;
            ViewBag.ipID = InstitucionPostulanteID;
            // An entry nobody has commented on yet shows the blank model.
            if (String.IsNullOrEmpty(gp.Comentario))
            {
                return View("ComentariosEvaluador", ce);
            }
            // Comentario holds a JSON array of ComentariosEvaluadoresViewModel, one element per
            // evaluator, as written by the two save actions.
            var comentarios = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);
            if (evaluador != null)
            {
                // An evaluator with no element of their own in the array gets the blank model, so
                // other evaluators' comments are never shown here.
                var comentarioEvaluador = comentarios.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);
                if(comentarioEvaluador == null)
                    return View("ComentariosEvaluador", ce);
                return View("ComentariosEvaluador", comentarioEvaluador);
            }
            return View("ComentariosEvaluador", ce);
        }
        public ActionResult IniciarEvaluacion(int subCriterioID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == subCriterioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).FirstOrDefault();
                return RedirectToAction("GenerarComentarios", new { id = gp.EjemploID, guiaPostulanteID = gp.GuiaPostulanteID, InstitucionPostulanteID = InstitucionPostulanteID, criterioSeleccionado = criterioSeleccionado });

        }
        [HttpPost]
        [AllowAnonymous]     
        public bool GuardarComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID)
        {
            // The action allows anonymous access, so authentication is checked here instead, and a
            // bool is returned to the AJAX caller rather than a redirect. The
            // InstitucionPostulanteID parameter is not read.
            if (User.Identity.IsAuthenticated)
            {
                List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();
                List<ComentariosEvaluadoresViewModel> comentariosGuardados = new List<ComentariosEvaluadoresViewModel>();
                string comentariosParaGuardar = "";
                // The entry is located by the GuiaPostulanteID posted inside the model.
                var guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);
                // With stored comments, the current user's evaluator element is updated or the
                // posted model is appended. Without any, a new one-element array is written.
                if (!String.IsNullOrEmpty(guiapostulante.Comentario))
                {
                    var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                    var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == guiapostulante.PremioID);
                    comentariosGuardados = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(guiapostulante.Comentario);
                    var comentarioExistenteDeEvaluador =
                        comentariosGuardados.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);
                    if (comentarioExistenteDeEvaluador != null)
                    {
                        //Valida si el evaluador ya guardo un comentario de este ejemplo para asi actualizar el comentario en vez de enviarlo de nuevo. 
                        comentariosGuardados.Remove(comentarioExistenteDeEvaluador);
                        // Removing and re-adding moves the edited element to the end of the array.
                        // EvaluadorID is taken from the server-side lookup here, while the append
                        // and first-comment paths store the EvaluadorID exactly as posted.
                        comentarioExistenteDeEvaluador.EvaluadorID = evaluador.EvaluadorPremioID;
                        comentarioExistenteDeEvaluador.EjemploID = model.EjemploID;
                        comentarioExistenteDeEvaluador.GuiaPostulanteID = model.GuiaPostulanteID;
                        comentarioExistenteDeEvaluador.Fortalezas = model.Fortalezas;
                        comentarioExistenteDeEvaluador.InformRetorno = model.InformRetorno;
                        comentarioExistenteDeEvaluador.PuntoDeVista = model.PuntoDeVista;
                        comentariosGuardados.Add(comentarioExistenteDeEvaluador);
                    }
                    else
                    {
                        //Si el evaluador nunca ha escrito comentario por este ejemplo se agrega a la lista.
                        comentariosGuardados.Add(model);
                    }
                    // The whole array is serialized back, so the elements of every other evaluator
                    // are kept unchanged.
                    comentariosParaGuardar = JsonConvert.SerializeObject(comentariosGuardados);
                }
                else
                {
                    // First comment on this entry: the stored value becomes a one-element array.
                    comentarios.Add(model);
                    comentariosParaGuardar = JsonConvert.SerializeObject(comentarios);
                }
                // The full Comentario string is replaced and then saved together with the current
                // user's id.
                guiapostulante.Comentario = comentariosParaGuardar;
                guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
                return true;
            }
            return false;

        }
        [HttpPost]
        [Authorize]
        public string GuardarAndSiguienteComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            // Same merge as GuardarComentariosEvaluadoresJson, but access is enforced by the
            // Authorize attribute, and it answers with the next entry's URL instead of a bool.
            List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();
            List<ComentariosEvaluadoresViewModel> comentariosGuardados = new List<ComentariosEvaluadoresViewModel>();
            string comentariosParaGuardar = "";
            var guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);
            if (!String.IsNullOrEmpty(guiapostulante.Comentario))
            {
                var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == guiapostulante.PremioID);
                comentariosGuardados = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(guiapostulante.Comentario);
                var comentarioExistenteDeEvaluador =
                    comentariosGuardados.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);
                if (comentarioExistenteDeEvaluador != null)
                {
                    //Valida si el evaluador ya guardo un comentario de este ejemplo para asi actualizar el comentario en vez de enviarlo de nuevo. 
                    comentariosGuardados.Remove(comentarioExistenteDeEvaluador);
                    comentarioExistenteDeEvaluador.EvaluadorID = evaluador.EvaluadorPremioID;
                    comentarioExistenteDeEvaluador.EjemploID = model.EjemploID;
                    comentarioExistenteDeEvaluador.GuiaPostulanteID = model.GuiaPostulanteID;
                    comentarioExistenteDeEvaluador.Fortalezas = model.Fortalezas;
                    comentarioExistenteDeEvaluador.InformRetorno = model.InformRetorno;
                    comentarioExistenteDeEvaluador.PuntoDeVista = model.PuntoDeVista;
                    comentariosGuardados.Add(comentarioExistenteDeEvaluador);
                }
                else
                {
                    //Si el evaluador nunca ha escrito comentario por este ejemplo se agrega a la lista.
                    comentariosGuardados.Add(model);
                }
                comentariosParaGuardar = JsonConvert.SerializeObject(comentariosGuardados);
            }
            else
            {
                comentarios.Add(model);
                comentariosParaGuardar = JsonConvert.SerializeObject(comentarios);
            }
            guiapostulante.Comentario = comentariosParaGuardar;
            guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
            // The next URL uses the stored entry's InstitucionPostulanteID, not the
            // InstitucionPostulanteID parameter, which is not read.
            return GuardarAndSiguienteEjemplo(model.GuiaPostulanteID, guiapostulante.InstitucionPostulanteID, criterioSeleccionado);

        }
        public ViewResult GuiaInstitucion(int InstitucionPublicaID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda)
        {
            // Several applicant records can carry the same InstitucionID; only the first match is
            // used, and its premio scopes the entry list.
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == InstitucionPublicaID);
            var list = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == ip.InstitucionPostulanteID);
            var Criterios = list.Select(x => x.CriterioID).Distinct();
            List<GuiaPostulantes> guiaPostulantes = new List<GuiaPostulantes>();
            List<Criterio> criterios = new List<Criterio>();

            // Renders the Index view with an unmaterialized query and none of the ViewBag values
            // Index itself sets.
            return View("Index", list);
        }
        public ActionResult EditarEjemplo(int id, int guiaPostulanteID)
        {
            // The id parameter is not read. Evidence is listed for the entry's whole institution,
            // unlike GenerarComentarios, which lists only the entry's own evidence.
            var ejemplo = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            var evidencias = EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == ejemplo.InstitucionPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada).ToList();
            ViewBag.evidencias = evidencias;
            return PartialView("_editarEjemplo", ejemplo);

        }
        [ValidateInput(false)]
        public ActionResult puntuarSubCriterio(int GuiaPostulantePuntuacionID, string criterioID, string vista, string mensaje = "", string texto = "", string tipo = "")
        {
            // Gathers, from every entry of the score row's subcriterion at that institution, only
            // the comments written by the score row's evaluator. Each comment is tagged with its
            // entry's Ejemplo text for display.
            var gpp = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.FirstOrDefault(x => x.GuiaPostulantePuntuacionID == GuiaPostulantePuntuacionID);
            var guiaposts = guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == gpp.SubCriterioID && x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);
            List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();
            foreach (var item in guiaposts)
            {
                if (!String.IsNullOrEmpty(item.Comentario))
                {
                    // The stored array holds every evaluator's comments, so filtering on
                    // gpp.EvaluadorID keeps this page to one evaluator.
                    foreach (var comentario in JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(item.Comentario).Where(x=>x.EvaluadorID == gpp.EvaluadorID))
                    {
                        comentario.Ejemplo = item.Ejemplo;
                        comentarios.Add(comentario);
                    }
                    
                }
            }

            // criterioID may arrive as a criterion code or as a numeric id string. The code match
            // is tried first, and the CriterioID text is tried only when no entry has that code.
            ViewBag.criterio = guiaposts.FirstOrDefault(x => x.CriterioCodigo == criterioID);
            if (ViewBag.criterio == null)
            {
                ViewBag.criterio = guiaposts.FirstOrDefault(x => x.CriterioID.ToString() == criterioID);
            }
            ViewBag.comentarios = comentarios;
            // The message fields default to empty strings; a redirect can fill them from the query
            // string to show a notice on this page.
            var m = new Mensajes { mensaje = mensaje, texto = texto, tipo = tipo };
            ViewBag.mensaje = m;
            ViewBag.NombreIp = ip.InstitucionNombre;
            // Only the exact value "POST" selects the post-visit view; any other value, including
            // null, selects the regular scoring view.
            if (vista == "POST")
            {
                return View("PuntuarSubCriterioPostVisita", gpp);
            }
            return View("PuntuarSubCriterio", gpp);
        }
        [HttpGet]
        public ActionResult VerEvidencia(int id)
        {
            // Path.GetFileName keeps only the last segment of the stored path, so the file is
            // looked up directly inside ~/Evidencias.
            string archivo = Path.GetFileName(EvidenciaRepository.GetEvidenciaById(id).RutaEvidencia);
            string path = Server.MapPath("~/Evidencias/");
            string filePath = path + archivo;
            if (System.IO.File.Exists(path + archivo))
            {
                string extension = Path.GetExtension(archivo);
                extension = extension.ToLower();
                // The extension is lowercased first. .jpg and .png are sent as an image, and every
                // other extension is sent as application/pdf.
                if (extension == ".jpg" || extension == ".png")
                {
                    // An inline Content-Disposition asks the browser to display the file rather
                    // than download it.
                    Response.AddHeader("Content-Disposition", "inline; filename=" + archivo);
                    return File(filePath, "image/jpeg");
                }
                else
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + archivo);
                    return File(filePath, "application/pdf");
                }
            }
            else
            {

                // The NoExiste view uses this flag to show its missing-file message.
                ViewBag.error = true;
                return View("NoExiste");
            }
        }
        public ActionResult VerMemoria(int InstitucionPostulanteID)
        {
            // Picks the most recently updated memoria with Estado null for the institution. The
            // NoExiste view is returned when there is no memoria, no institution record or no file
            // on disk.
            var memo = MemoriaGuiaPostulanteRepository.Memorias.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == null).OrderByDescending(x => x.UltimaActualizacion).FirstOrDefault();
            if(memo == null)
            {
                return View("NoExiste");
            }
            var ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (ip == null)
            {
                return View("NoExiste");
            }
            else { 
                if (memo != null)
                {
                    // RutaMemoria is resolved under ~/Memorias, and the file is always sent inline
                    // as PDF, whatever its extension.
                    string outputTempFilePath = Server.MapPath("~/Memorias/" + memo.RutaMemoria);
                    if (System.IO.File.Exists(outputTempFilePath))
                    {
                        string extension = Path.GetExtension(outputTempFilePath);
                        string archivo = Path.GetFileName(outputTempFilePath);
                        Response.AddHeader("Content-Disposition", "inline; filename=" + archivo);
                        return File(outputTempFilePath, "application/pdf");
                    }
                    ViewBag.error = true;


                }
            }
            return View("NoExiste");

        }
        public ViewResult EditarGuiaPostulante(int id)
        {
            // Loads the entry and fills the five dropdowns with its current ids preselected. Both
            // date labels show the server's current time.
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes
             .FirstOrDefault(p => p.GuiaPostulanteID == id);
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            PoblarGuiasDropDownList(guiapostulante.GuiaID);
            PoblarPremioDropDownList(guiapostulante.PremioID);
            PoblarEjemploDropDownList(guiapostulante.EjemploID);
            PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
            PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
            return View(guiapostulante);
        }

        [HttpPost]
        public ActionResult EditarGuiaPostulante(GuiaPostulantes guiapostulante, List<HttpPostedFileBase> Evidencias)
        {
            // A valid post saves any uploaded files first, then persists the entry and redirects
            // to GuiaInstitucion using the institution's InstitucionID.
            if (ModelState.IsValid)
            {
                string nombreArchivo = string.Empty;
                var ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(guiapostulante.InstitucionPostulanteID);

                // Evidencias is null when the form posts no file input at all; null slots within
                // the list are skipped one by one.
                if (Evidencias != null)
                {
                    try
                    {
                        var errorMessage = new StringBuilder();
                        foreach (var evidencia in Evidencias)
                        {
                            if (evidencia != null)
                            {
                                int filesize = evidencia.ContentLength;

                                // Size must be strictly between 0 and 4,000,000 bytes. A
                                // 4,000,000-byte file or an empty file both get the size message.
                                if (evidencia != null && (filesize < 4000000 && filesize > 0))
                                {
                                    var filePath = new FilePath()
                                    {
                                        FileName = Path.GetFileName(evidencia.FileName),
                                        Extension = Path.GetExtension(evidencia.FileName)
                                    };
                                    var extension = Path.GetExtension(evidencia.FileName);
                                    var uniqueFileName = Guid.NewGuid().ToString();
                                    // Extensions are compared upper-cased against a fixed list.
                                    // Accepted files go into a folder named after the institution,
                                    // as GUID_originalname, so two uploads with the same name do
                                    // not overwrite each other.
                                    if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG" || extension.ToUpper() == ".DOC" || extension.ToUpper() == ".DOCX" || extension.ToUpper() == ".PDF" || extension.ToUpper() == ".MP4" || extension.ToUpper() == ".MEPG-4")
                                    {
                                        var carpetaEvidencias = Server.MapPath("~/Evidencias/" + ip.InstitucionNombre);
                                        // CreateDirectory does nothing when the folder already
                                        // exists, so the first upload for an institution creates
                                        // it.
                                        Directory.CreateDirectory(carpetaEvidencias);
                                        nombreArchivo = Path.Combine(carpetaEvidencias + "/" + uniqueFileName + "_" + filePath.FileName);
                                        // Each accepted file overwrites Evidencia, so after
                                        // several uploads it holds the full disk path of the last
                                        // one.
                                        guiapostulante.Evidencia = nombreArchivo;
                                        evidencia.SaveAs(nombreArchivo);
                                    }
                                    else
                                    {
                                        errorMessage.AppendLine(string.Format("El tipo de archivo seleccionado no es valido. Nombre de Archivo {0}.", evidencia.FileName));
                                    }
                                }
                                else
                                {
                                    errorMessage.AppendLine(String.Format("El archivo {0}, tiene un tamano mayor a lo permitido.", evidencia.FileName));
                                }
                            }
                        }
                        // Any rejected file re-renders the form with the collected messages and
                        // the entity is not saved. Files accepted earlier in the same loop stay on
                        // disk.
                        if (errorMessage.Length > 0)
                        {
                            TempData["message"] = errorMessage.ToString();
                            PoblarGuiasDropDownList(guiapostulante.GuiaID);
                            PoblarPremioDropDownList(guiapostulante.PremioID);
                            PoblarEjemploDropDownList(guiapostulante.EjemploID);
                            PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                            PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                            return View(guiapostulante);
                        }
                    }
                    catch (DataException)
                    {
                        // A DataException re-renders the form with the image-type message, both in
                        // ModelState and in TempData.
                        ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                        PoblarGuiasDropDownList(guiapostulante.GuiaID);
                        PoblarPremioDropDownList(guiapostulante.PremioID);
                        PoblarEjemploDropDownList(guiapostulante.EjemploID);
                        PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                        PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                        TempData["message"] = string.Format("El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                        return View(guiapostulante);

                    }

                }
                    // Also reached when no files were posted. ip is needed afterwards only for the
                    // redirect's InstitucionID.
                    guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
                    TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiapostulante.GuiaPostulanteID);
                return RedirectToAction("GuiaInstitucion", new { InstitucionPublicaID = ip.InstitucionID });

            }
            else
            {
                // The dropdowns are rebuilt because ViewBag does not survive the post back, and
                // the edit view needs them to render.
                PoblarGuiasDropDownList(guiapostulante.GuiaID);
                PoblarPremioDropDownList(guiapostulante.PremioID);
                PoblarEjemploDropDownList(guiapostulante.EjemploID);
                PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(guiapostulante);
            }
        }
        public ViewResult CrearGuiaPostulante()
        {
            // Reuses the edit view with an empty entity and no preselected dropdown values.
            PoblarGuiasDropDownList();
            PoblarPremioDropDownList();
            PoblarEjemploDropDownList();
            PoblarEquipoPostulacionesDropDownList();
            PoblarPremioPersonaDropDownList();
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            return View("EditarGuiaPostulante", new GuiaPostulantes());
        }
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            // Only rows with Estado true, ordered by description. The SelectList is stored under
            // the ViewBag key named after the bound property, so a DropDownList helper with that
            // name picks it up.
            var guiaQuery = from d in guiapostulantesRepository.Guia
                            where d.Estado == true
                            orderby d.Descripcion
                            select d;
            ViewBag.GuiaID = new SelectList(guiaQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }
        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var premioQuery = from d in guiapostulantesRepository.Premio
                              where d.Estado == true
                              orderby d.Descripcion
                              select d;
            ViewBag.PremioID = new SelectList(premioQuery, "PremioID", "Descripcion", premioSeleccionado);
        }
        private void PoblarEjemploDropDownList(object ejemploSeleccionado = null)
        {
            var ejemploQuery = from d in guiapostulantesRepository.Ejemplos
                               where d.Estado == true
                               orderby d.Descripcion
                               select d;
            ViewBag.EjemploID = new SelectList(ejemploQuery, "EjemploID", "Descripcion", ejemploSeleccionado);
        }
        private void PoblarEquipoPostulacionesDropDownList(object EquipoEvaluadorSeleccionado = null)
        {
            // Team assignments have no description, so the id serves as both value and text, and
            // the list is stored under the EquipoPostulacionesID key.
            var EquipoEvaluadorQuery = from d in guiapostulantesRepository.EquipoEvaluador
                                       where d.Estado == true
                                       orderby d.EquipoEvaluadorID
                                       select d;
            ViewBag.EquipoPostulacionesID = new SelectList(EquipoEvaluadorQuery, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoEvaluadorSeleccionado);
        }
        private void PoblarPremioPersonaDropDownList(object premioPersonaSeleccionado = null)
        {
            // Same pattern: active rows only, with the id as both value and text.
            var premioPersonaQuery = from d in guiapostulantesRepository.PremioPersonas
                                     where d.Estado == true
                                     orderby d.PremioPersonaID
                                     select d;
            ViewBag.PremioPersonaID = new SelectList(premioPersonaQuery, "PremioPersonaID", "PremioPersonaID", premioPersonaSeleccionado);
        }
        private void PuntuacionesTotales(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalculoPuntuacion>(@"sp_CalcularPuntuacion");
            // Both parameters are bound by name in the SQL text. ToList runs the procedure
            // immediately, so resultCriterio holds the rows before the method returns.
            NpgsqlParameter premio = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter inst = new NpgsqlParameter("@institucionid", institucionId);
            resultCriterio  = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid",premio, inst).ToList();

        }
        private void PuntuacionesTotalesSubCriterios(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>(@"sp_CalcularPuntuacionSubCriterios");
            // Same call shape as PuntuacionesTotales; the rows go into result for the subcriterion
            // score table.
            NpgsqlParameter premio = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter inst = new NpgsqlParameter("@institucionid", institucionId);
            result = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("EXEC sp_CalcularPuntuacionSubCriterios @premioID, @institucionid", premio, inst).ToList();
        }        
        private void PuntuacionesTotalesSubCriteriosPostVisita(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionSubCriteriosPostVisita>(@"sp_CalcularPuntuacionSubCriteriosPostVisita");
            // Same call shape again; the rows go into resultPostVisita, which only IndexPostVisita
            // reads.
            NpgsqlParameter premio = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter inst = new NpgsqlParameter("@institucionid", institucionId);
            resultPostVisita = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriteriosPostVisita>("EXEC sp_CalcularPuntuacionSubCriteriosPostVisita @premioID, @institucionid", premio, inst).ToList();
        }
    }
}
