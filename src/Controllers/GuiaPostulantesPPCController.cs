/*
 * Serves the evaluation screens of an award's applicant guide: the per-institution guide listing,
 * pre- and post-visit criterion scoring, per-evaluator comments on each example, evidence and
 * report downloads, and editing of guide rows. Actions read users, awards, teams and guide rows
 * through injected repositories, and store comments as a JSON array inside each guide row's
 * Comentario column. Three public list fields hold stored-procedure results; each is filled by a
 * private helper that must run before the matching field is copied into ViewBag. Example
 * navigation orders an institution's rows by criterion, subcriterion and example code, and the
 * comment-saving actions hand off to that navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System.IO;
using System.Text;
using Microsoft.AspNet.Identity;
using System.Data;
using System.Data.Entity;
using System.Web.Routing;
using ProyectoCalidad.WebUI.Models;
using Newtonsoft.Json;
using System.Data.Entity.Infrastructure;
using System.Security.AccessControl;
using Npgsql;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// MVC creates one controller instance per request, so the result fields below carry state only
    /// from a helper call to the ViewBag assignment that follows it inside the same action.
    /// </summary>
    public class GuiaPostulantesPPCController : Controller
    {
        /// <summary>
        /// Per-subcriterion totals from the pre-visit procedure; null until
        /// PuntuacionesTotalesSubCriterios runs in the current request.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriterios> result;
        /// <summary>
        /// Post-visit counterpart, filled only by PuntuacionesTotalesSubCriteriosPostVisita, which
        /// only IndexPostVisita calls.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriteriosPostVisita> resultPostVisita;
        /// <summary>
        /// Per-criterion totals, filled by PuntuacionesTotales and read by both index actions right
        /// after the call.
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
        private ISubCriterioRepository SubCriterioRepository;
        /// <summary>
        /// Holds the PPC score rows: Index sums them per criterion, and the two
        /// GuardarPuntuacionPPC actions write single rows through its Guardar method.
        /// </summary>
        private readonly IGuiaPostulantePuntuacionPPCRepository GuiaPPC;
        /// <summary>
        /// Context created with the controller and used only by the three stored-procedure helpers
        /// at the end of the class.
        /// </summary>
        EFDbContext db = new EFDbContext();

        private const int defaultPageSize = 10;
        public int PageSize = 4;

        /// <summary>
        /// Stores each of the fifteen injected repositories in its matching field and does no other
        /// work.
        /// </summary>
        public GuiaPostulantesPPCController(IGuiaRepository GuiaRepo, IGuiaPostulantesRepository guiapostulantesRepo,
            IPremioRepository PremioRepo ,IEjemplosRepository ejemploRepository, IInstitucionPostulanteRepository InstitucionPostulanteRepo, IUsuariosRepository usuarioRepository, IGuiaPostulantePuntuacionPPCRepository guiaPPC,
             IEvaluadorPremioRepository evaluadorPremioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository,
            ICriteriosRepository criterioRepository ,ISubCriterioRepository subCriterioRepository, IEvidenciasRepository evidenciaRepository)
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
            this.GuiaPPC = guiaPPC;
            this.CriterioRepository = criterioRepository;
            this.EquipoEvaluadorRepository = equipoEvaluadorRepository;
            this.SubCriterioRepository = subCriterioRepository;
        }




        /// <summary>
        /// Renders the guide rows of one institution postulation. How much extra data goes into
        /// ViewBag depends on the current user's role and on whether they are an aspirant.
        /// InstitucionPostulanteID selects the postulation, and criterioSelecionado is echoed back
        /// so the view can reopen the chosen criterion.
        /// </summary>
        [Authorize]
        public ActionResult Index(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {

            // The user record supplies Role and Aspirante, which choose among the branches below.
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);

            ViewBag.NombreIp = ip.InstitucionNombre;



            // Jury members get only this institution's rows within its own award, ordered by
            // criterion code, with none of the scoring data.
            if (user.Role == "JURADO")
            {

                var guiaPostulantes = guiapostulantesRepository.GuiaPostulantes
                .Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID)
                .OrderBy(x => x.CriterioCodigo);
                return View(guiaPostulantes);

            }

            // Both external-evaluator roles share this branch. Non-aspirant evaluators get the
            // full scoring data; aspirants take the else part and get the plain listing.
            if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                if (user.Aspirante == false)
                {

                    // The evaluator record links this user to the institution's award. Its
                    // EquipoID leads to the team, and the team plus the institution lead to the
                    // active (Estado true) team assignment whose AprobacionVisita is shown later.
                    EvaluadorPremio evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == ip.PremioID);
                    Equipos equipo = EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                    EquipoEvaluador equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault( x => x.InstitucionPostulanteID ==  InstitucionPostulanteID && x.EquipoID == equipo.EquipoID && x.Estado == true);
                    if (ip == null)
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new { premioId = evaluador.PremioID, mensaje = "Solicitud Inválida", texto = "No se pudo encontrar la insitución seleccionada, ID?", tipo = "error" });
                    }
                    
                    

                    // ViewBag.memoria is set only when a report record exists: true or false
                    // depending on whether its file is present under ~/Memorias. With no record it
                    // is left unset.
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

                    // Each helper fills a field that is read on the very next line, so each call
                    // must stay before its ViewBag assignment.
                    PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionSubCriterio = result;

                    PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionCriterio = resultCriterio;


                    var guiaPostulantes = guiapostulantesRepository.GuiaPostulantes
                        .Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID)
                        .OrderBy(x => x.CriterioCodigo);

                    List<GuiaPostulantePuntuacion> puntuacionesEquipo = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado).ToList();


                    // These are the PPC score rows of this institution across all criteria; the
                    // loop below groups them by CriterioID.
                    var CriteriosPost = GuiaPPC.Lista.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID);


                    var evaluadoresequipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();

                    // The guide id comes from the first row; the criteria of that guide decide
                    // which PPC totals are built.
                    var GuiaID = guiaPostulantes.Select(x => x.GuiaID).FirstOrDefault();

                    var criterios = CriterioRepository.Criterios.Where(x => x.GuiaID == GuiaID).ToList();
                    List<PuntuacionPostulantePPCModel> ListaPuntuacion = new List<PuntuacionPostulantePPCModel>();
                    // Builds one model for each criterion that has at least one PPC row, so
                    // unscored criteria are left out of the view's totals. TotalPre and TotalPost
                    // sum that criterion's pre- and post-visit scores.
                    foreach (var item in criterios)
                    {
                        if (CriteriosPost.Any(x => x.CriterioID == item.CriterioID))
                        {
                            PuntuacionPostulantePPCModel model = new PuntuacionPostulantePPCModel()
                            {
                                TotalPre = CriteriosPost.Where(x => x.CriterioID == item.CriterioID).Sum(x => x.PuntuacionPostulantePre),
                                TotalPost = CriteriosPost.Where(x => x.CriterioID == item.CriterioID).Sum(x => x.PuntuacionPostulantePost),
                                Criterio = CriterioRepository.Criterios.FirstOrDefault(x => x.CriterioID == item.CriterioID),
                                ActivarPost = false,
                            };
                            // Post-visit scoring is enabled only when the pre-visit total is
                            // strictly above 50. Rows scoring 30 and 25 give 55 and enable it; a
                            // total of exactly 50 leaves it off.
                            model.ActivarPost = model.TotalPre > 50;
                            ListaPuntuacion.Add(model);

                        }

                    }

                 
                    ViewBag.puntuacionTotal = ListaPuntuacion;


                    ViewBag.evaluador = evaluador;

                    // AprobacionVisita of the active team assignment reaches the view as the
                    // preliminary flag.
                    ViewBag.preliminar =  equipoEvaluador.AprobacionVisita;

                   
                    ViewBag.CriterioSeleccionado =  criterioSelecionado;
                    ViewBag.premio = PremioRepository.GetPremioGetById(ip.PremioID);
                    // Every PPC row in the repository, not only this institution's, is passed to
                    // the view.
                    ViewBag.guiaPPC = GuiaPPC.Lista.ToList();
                    ViewBag.evaluadoresequipo = evaluadoresequipo;



                return View(guiaPostulantes);
                }
                else
                {
                    // Aspirants get an empty preliminary flag and every row of the institution,
                    // with no award filter.
                    ViewBag.preliminar = "";
                    List <GuiaPostulantes> guia = guiapostulantesRepository.GuiaPostulantes
                        .Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID)
                        .OrderBy(x => x.CriterioCodigo).ToList();

                

                    return View(guia);
                }




            }


            // Roles other than jury and external evaluator reach this listing, which matches the
            // aspirant one: all rows of the institution by criterion code, with an empty
            // preliminary flag.
            ViewBag.preliminar = "";
            List<GuiaPostulantes> guiaPuntuada = guiapostulantesRepository.GuiaPostulantes
                   .Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID)
                   .OrderBy(x => x.CriterioCodigo).ToList();

          
            return View(guiaPuntuada);
        }


        /// <summary>
        /// Records an evaluator's pre-visit score for a subcriterion as one PPC row, then returns
        /// to Index for the same institution and criterion. guiaPpcId is copied into the row's key,
        /// and the repository's Guardar persists the row.
        /// </summary>
        public ActionResult GuardarPuntuacionPPCPostulantePre(int puntuacionPre,  int guiaPpcId,  int? ipId, int? scId, int? guiaPostulanteId, string criterioSelecionado, int? variableID)
        {
            // Without an institution or a guide row there is nothing to attach the score to, so
            // the request goes straight back to Index.
            if (!ipId.HasValue || !guiaPostulanteId.HasValue)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, id = variableID, CriterioSeleccionado = criterioSelecionado});
            }
            // CriterioID is looked up from the subcriterion so Index can sum rows per criterion.
            // SubCriterioID becomes 0 when scId is absent. Creation and modification both get the
            // current time, and UserId records who scored.
            var evaluacion = new GuiaPostulantePuntuacionPPC
            {

                GuiaPostulantePuntuacionPPCID = guiaPpcId,
                InstitucionPostulanteID = ipId.Value,
                PuntuacionPostulantePre = puntuacionPre,
                Creacion = DateTime.Now,
                Modificacion = DateTime.Now,
                Estado = true,
                GuiaPostulanteID = guiaPostulanteId.Value,
                UserId = User.Identity.GetUserId(),
                CriterioID = SubCriterioRepository.SubCriterios.FirstOrDefault(x => x.SubCriterioID == scId).CriterioID,
                SubCriterioID = scId.GetValueOrDefault()



        };

            GuiaPPC.Guardar(evaluacion);

            // The route values keep the institution, the variable id and the criterion, so the
            // listing reopens where the evaluator was.
            return RedirectToAction("Index",  new { InstitucionPostulanteID = ipId, id = variableID, CriterioSeleccionado = criterioSelecionado });
        }

        /// <summary>
        /// Same flow as the pre-visit action, except that the value received in the parameter named
        /// puntuacionPre is stored as PuntuacionPostulantePost. PuntuacionPostulantePre is not set,
        /// so it keeps its type's default.
        /// </summary>
        public ActionResult GuardarPuntuacionPPCPostulantePost(int puntuacionPre, int guiaPpcId, int? ipId, int? scId, int? guiaPostulanteId, string criterioSelecionado, int? variableID)
        {
            if (!ipId.HasValue || !guiaPostulanteId.HasValue)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, id = variableID, CriterioSeleccionado = criterioSelecionado });
            }
            var evaluacion = new GuiaPostulantePuntuacionPPC
            {

                GuiaPostulantePuntuacionPPCID = guiaPpcId,
                InstitucionPostulanteID = ipId.Value,
                PuntuacionPostulantePost = puntuacionPre,
                Creacion = DateTime.Now,
                Modificacion = DateTime.Now,
                Estado = true,
                GuiaPostulanteID = guiaPostulanteId.Value,
                UserId = User.Identity.GetUserId(),
                CriterioID = SubCriterioRepository.SubCriterios.FirstOrDefault(x => x.SubCriterioID == scId).CriterioID,
                SubCriterioID = scId.GetValueOrDefault()



            };

            GuiaPPC.Guardar(evaluacion);

            return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, id = variableID, CriterioSeleccionado = criterioSelecionado});
        }



        /// <summary>
        /// Post-visit variant of Index. Jury users get the award listing. Non-aspirant external
        /// evaluators get pre- and post-visit subcriterion totals, criterion totals, their own
        /// scores and the team's scores. Everyone else gets every row of the institution.
        /// </summary>
        [Authorize]
        public ActionResult IndexPostVisita(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado)
        {


            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

            if (user.Role == "JURADO")
            {

                var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);


                var guiaPostulantes = guiapostulantesRepository.GuiaPostulantes
                        .Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID)
                        .OrderBy(x => x.CriterioCodigo);
                return View(guiaPostulantes);
            }

            if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                if (user.Aspirante == false)
                {

                    InstitucionPostulante ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                    // The user's evaluator records are materialized, then the first one for the
                    // institution's award is taken. When no institution matched, ip == null
                    // accepts any of the user's records, so the redirect below can still use
                    // evaluator.PremioID.
                    EvaluadorPremio evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).ToList().FirstOrDefault(x => ip == null || x.PremioID == ip.PremioID);
                    Equipos equipo = EquipoRepository.Equipos.FirstOrDefault(x => x.EquipoID == evaluador.EquipoID);
                    

                    // Unlike Index, this lookup does not require Estado true, so an inactive team
                    // assignment can also supply FormularioVisita.
                    EquipoEvaluador equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.EquipoID == equipo.EquipoID);


                    // With no matching institution, the user goes back to the institution list of
                    // the evaluator's award with an error message.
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

                    // Both subcriterion helpers run before their fields are read. The post-visit
                    // one fills resultPostVisita, which only this action exposes.
                    PuntuacionesTotalesSubCriterios(ip.PremioID, ip.InstitucionPostulanteID);
                    PuntuacionesTotalesSubCriteriosPostVisita(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionSubCriterio = result;
                    ViewBag.SPpuntuacionSubCriterioPostVisita = resultPostVisita;

                    PuntuacionesTotales(ip.PremioID, ip.InstitucionPostulanteID);
                    ViewBag.SPpuntuacionCriterio = resultCriterio;


                    var guiaPostulantes = guiapostulantesRepository.GuiaPostulantes
                        .Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID)
                        .OrderBy(x => x.CriterioCodigo);

                    // Scores filtered to this evaluator feed ViewBag.puntuacion, and the team-wide
                    // list feeds ViewBag.puntuacionesPorEvaluadores. Both keep only rows with
                    // Estado true.
                    List<GuiaPostulantePuntuacion> puntuacionesEvaluador = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID && x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado).ToList();
                    List<GuiaPostulantePuntuacion> puntuacionesEquipo = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == true).ToList();

                    List<Criterio> crit = new List<Criterio>();
                    // Collects one Criterio for each distinct CriterioID among the rows; a
                    // CriterioID with no matching criterion adds a null entry.
                    foreach (var item in guiaPostulantes.Select(x => x.CriterioID).Distinct())
                    {
                        crit.Add(CriterioRepository.Criterios.FirstOrDefault(x => x.CriterioID == item));
                    }
                    ViewBag.criterios = crit;
                    var evaluadoresequipo = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipo.EquipoID).ToList();
                    ViewBag.puntuacionesPorEvaluadores = puntuacionesEquipo;
                    ViewBag.evaluador = evaluador;
                    // FormularioVisita of the team assignment drives the post-visit flag in the
                    // view.
                    ViewBag.postvisita = equipoEvaluador.FormularioVisita;
                    ViewBag.CriterioSeleccionado = criterioSelecionado;
                    ViewBag.premio = PremioRepository.GetPremioGetById(ip.PremioID);
                    ViewBag.NombreIp = ip.InstitucionNombre;
                    ViewBag.puntuacion = puntuacionesEvaluador;
                    ViewBag.evaluadoresequipo = evaluadoresequipo;


                    return View(guiaPostulantes);
                }
            }

            // Covers roles other than jury and evaluator, and also aspirant evaluators, who reach
            // it because the evaluator branch has no else for them.
            List<GuiaPostulantes> guiaPuntuada = guiapostulantesRepository.GuiaPostulantes
             .Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID)
             .OrderBy(x => x.CriterioCodigo).ToList();
            return View(guiaPuntuada);
        }



        /// <summary>
        /// Renders the _botonEvaluador partial for one evaluator record. The evaluator's user, the
        /// guide row id and the criterion are passed through ViewBag for the button.
        /// </summary>
        public ActionResult botonEvaluar(int evaluadorID, int gpID, string criterioID)
        {
            var ev = EvaluadorPremioRepository.GetEvaluadorPremioById(evaluadorID);
            var user = UsuarioRepository.GetUsuariosById(ev.UsuarioID);
            ViewBag.user = user;
            ViewBag.gpid = gpID;
            ViewBag.criterio = criterioID;

            return PartialView("_botonEvaluador", ev);
        }


        // Ir Siguiente ejemplo
        [AllowAnonymous]
        public ActionResult SiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            // Rows are ordered by criterion, subcriterion and example code and materialized.
            // SkipWhile then drops everything before the current row, and Skip(1) steps past it.
            // For rows A, B, C with current B this gives C. For current C nothing follows, so the
            // fallback reloads C and the evaluator stays on the same example. siguiente is null
            // only when the id matches no guide row at all.
            var siguiente = guiapostulantesRepository.GuiaPostulantes
                .Where(x => x.InstitucionPostulanteID == institucionPostulanteID)
                .OrderBy(x => x.CriterioCodigo)
                .ThenBy(x => x.SubCriterioCodigo)
                .ThenBy(x => x.EmeploCodigo).ToList()
                .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID)
                .Skip(1).FirstOrDefault() ?? guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
                
            if(siguiente == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }

            // The next row's CriterioID is sent as the criterion value in place of the one
            // received.
            return RedirectToAction("GenerarComentarios", new { id = siguiente.EjemploID, guiaPostulanteID = siguiente.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = siguiente.CriterioID });
        }

        /// <summary>
        /// Same lookup as SiguienteEjemplo, but it returns the target URL as a string instead of
        /// redirecting. GuardarAndSiguienteComentariosEvaluadoresJson returns this value after
        /// saving.
        /// </summary>
        public string GuardarAndSiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            var siguiente = guiapostulantesRepository.GuiaPostulantes
                            .Where(x => x.InstitucionPostulanteID == institucionPostulanteID)
                            .OrderBy(x => x.CriterioCodigo)
                            .ThenBy(x => x.SubCriterioCodigo)
                            .ThenBy(x => x.EmeploCodigo).ToList()
                            .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID)
                            .Skip(1).FirstOrDefault() ?? guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (siguiente == null)
            {
                return Url.Action("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }

            return Url.Action("GenerarComentarios", new { id = siguiente.EjemploID, guiaPostulanteID = siguiente.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = siguiente.CriterioID });
        }

        [AllowAnonymous]
        public ActionResult AnteriorEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {

            // Previous works like next, but on the reversed order. For A, B, C reversed to C, B, A
            // with current B, the row after B is A. At the first row nothing precedes it, so the
            // fallback returns that row. The fallback searches only this institution's rows, so an
            // id from another institution gives null and a redirect to Index.
            List<GuiaPostulantes> guiaPostulanteEjemplo = guiapostulantesRepository.GuiaPostulantes
                .Where(x => x.InstitucionPostulanteID == institucionPostulanteID)
                .OrderBy(x => x.CriterioCodigo)
                .ThenBy(x => x.SubCriterioCodigo)
                .ThenBy(x => x.EmeploCodigo).ToList();
            guiaPostulanteEjemplo.Reverse();

            var anterior = guiaPostulanteEjemplo
                .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID)
                .Skip(1).FirstOrDefault() ?? guiaPostulanteEjemplo.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (anterior == null)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }

            return RedirectToAction("GenerarComentarios", new { id = anterior.EjemploID, guiaPostulanteID = anterior.GuiaPostulanteID, InstitucionPostulanteID = institucionPostulanteID, criterioSelecionado = anterior.CriterioID });
        }

        /// <summary>
        /// Opens the comment form for one example row. It flags whether a next and a previous row
        /// exist and loads the row's open evidence. It shows this evaluator's earlier comment from
        /// the JSON in Comentario if there is one, and otherwise a fresh model carrying the
        /// example, row and award ids.
        /// </summary>
        public ActionResult GenerarComentarios(int id, int guiaPostulanteID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
            ViewBag.ipNombre = ip.InstitucionNombre;
            var gp = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            // The evaluator is matched by user and by the row's award. A user without such a
            // record still gets the form, with EvaluadorID left unset.
            var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == gp.PremioID);

            ComentariosEvaluadoresViewModel model = new ComentariosEvaluadoresViewModel();
            if (evaluador != null)
            {
                model.EvaluadorID = evaluador.EvaluadorPremioID;
            }
            model.EjemploID = id;
            model.GuiaPostulanteID = guiaPostulanteID;
            model.PremioID = gp.PremioID;


            List<GuiaPostulantes> guia = guiapostulantesRepository.GuiaPostulantes
                        .Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID)
                        .OrderBy(x => x.CriterioCodigo)
                        .ThenBy(x => x.SubCriterioCodigo)
                        .ThenBy(x => x.EmeploCodigo).ToList();

            // Uses the same ordering as the navigation actions but no fallbacks, so siguiente and
            // anterior are null at the ends and the view can hide its buttons. Reverse changes
            // guia in place, which is why the next row is found first.
            var siguiente = guia.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID)
                .Skip(1).FirstOrDefault();

            guia.Reverse();
            
            var anterior = guia
                .SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID)
                .Skip(1).FirstOrDefault();
            
            if(siguiente != null)
            {
                ViewBag.siguiente = true;
            } else
            {
                ViewBag.siguiente = false;
            }

            if (anterior != null)
            {
                ViewBag.anterior = true;
            } else
            {
               ViewBag.anterior = false;
            }


            // Lists only this row's evidence with a null Estado, newest first.
            var evidencia = EvidenciaRepository.Evidencias
                .Where(x => x.GuiaPostulanteID == gp.GuiaPostulanteID && x.Estado == null)
                .OrderByDescending(x => x.FechaAgregada).ToList();
            ViewBag.evidencias = evidencia;


            ViewBag.criterioSeleccionado = criterioSeleccionado;
            ViewBag.ejemplo = gp;
            ViewBag.ipID = InstitucionPostulanteID;

            // Comentario holds a JSON array of per-evaluator comment models. When it is empty
            // nobody has commented yet, and the fresh model is shown.
            if (string.IsNullOrEmpty(gp.Comentario))
            {
                return View("ComentariosEvaluador", model);
            }
            else
            {
                List<ComentariosEvaluadoresViewModel> listacomentarios = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);

                if (evaluador != null)
                {
                    // Only the first entry with a matching EvaluadorID is used; other evaluators'
                    // comments are not shown here.
                    var comentarios = listacomentarios.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);
                    if (comentarios == null)
                    {
                        return View("ComentariosEvaluador", model);
                    }
                    else
                    {
                        return View("ComentariosEvaluador", comentarios);
                    }
                }
                else
                {
                    return View("ComentariosEvaluador", model);
                }
            }
        }

        /// <summary>
        /// Starts evaluating a subcriterion at its first example for the given institution, in
        /// criterion, subcriterion and example code order, by redirecting to the comment form.
        /// </summary>
        public ActionResult IniciarEvaluacion(int subCriterioID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            GuiaPostulantes guia = guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == subCriterioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).FirstOrDefault();

            return RedirectToAction("GenerarComentarios", new { id = guia.EjemploID, guiaPostulanteID = guia.GuiaPostulanteID, InstitucionPostulanteID = InstitucionPostulanteID, criterioSelecionado = criterioSeleccionado});
        }


        /// <summary>
        /// Inserts or replaces the current evaluator's comment in the row's JSON list and saves the
        /// row, returning true. For an anonymous request it returns false without saving.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public bool GuardarComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID)
        {
            if (User.Identity.IsAuthenticated)
            {
                List<ComentariosEvaluadoresViewModel> nuevaListaComentarios = new List<ComentariosEvaluadoresViewModel>();
                List<ComentariosEvaluadoresViewModel> comentariosListas = new List<ComentariosEvaluadoresViewModel>();
                string comentarios = "";

                GuiaPostulantes guia = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);

                // When comments already exist, the current user's evaluator record for the row's
                // award identifies which entry to replace.
                if (!string.IsNullOrEmpty(guia.Comentario))
                {
                    var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                    var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == guia.PremioID);

                    comentariosListas = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(guia.Comentario);
                    var comentarioExistente = comentariosListas.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);

                    // The existing entry is removed, overwritten with the posted fields and
                    // appended again, so the latest edit ends up last in the array. Fields not
                    // copied from the post keep their stored values.
                    if (comentarioExistente != null)
                    {
                        comentariosListas.Remove(comentarioExistente);
                        comentarioExistente.EvaluadorID = evaluador.EvaluadorPremioID;
                        comentarioExistente.EjemploID = model.EjemploID;
                        comentarioExistente.GuiaPostulanteID = model.GuiaPostulanteID;
                        comentarioExistente.Fortalezas = model.Fortalezas;
                        comentarioExistente.InformRetorno = model.InformRetorno;
                        comentarioExistente.PuntoDeVista = model.PuntoDeVista;
                        comentariosListas.Add(comentarioExistente);

                    }
                    else
                    {
                        // With no earlier entry, the posted model is appended as sent, including
                        // whatever EvaluadorID it carries.
                        comentariosListas.Add(model);
                    }

                    comentarios = JsonConvert.SerializeObject(comentariosListas);
                }
                else
                {
                    // The first comment on a row starts a one-element array from the posted model.
                    nuevaListaComentarios.Add(model);
                    comentarios = JsonConvert.SerializeObject(nuevaListaComentarios);
                }
                guia.Comentario = comentarios;
                // The whole row is saved with the serialized array and the current user's id.
                guiapostulantesRepository.GuardarGuiaPostulante(guia, User.Identity.GetUserId());
                return true;
            }
            else
            {
                return false;
            }
            

        }

        /// <summary>
        /// Does the same insert-or-replace as GuardarComentariosEvaluadoresJson, guarded by
        /// Authorize rather than an in-method authentication check. It then returns the URL of the
        /// next example from GuardarAndSiguienteEjemplo, using the saved row's institution instead
        /// of the InstitucionPostulanteID parameter.
        /// </summary>
        [HttpPost]
        [Authorize]
        public string GuardarAndSiguienteComentariosEvaluadoresJson(ComentariosEvaluadoresViewModel model, int InstitucionPostulanteID, string criterioSeleccionado)
        {


            List<ComentariosEvaluadoresViewModel> nuevaListaComentarios = new List<ComentariosEvaluadoresViewModel>();
            List<ComentariosEvaluadoresViewModel> comentariosListas = new List<ComentariosEvaluadoresViewModel>();
            string comentarios = "";

            GuiaPostulantes guia = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == model.GuiaPostulanteID);

            if (!string.IsNullOrEmpty(guia.Comentario))
            {
                var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == guia.PremioID);
                comentariosListas = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(guia.Comentario);
                var comentarioExistente = comentariosListas.FirstOrDefault(x => x.EvaluadorID == evaluador.EvaluadorPremioID);

                if (comentarioExistente != null)
                {
                    comentariosListas.Remove(comentarioExistente);
                    comentarioExistente.EvaluadorID = evaluador.EvaluadorPremioID;
                    comentarioExistente.EjemploID = model.EjemploID;
                    comentarioExistente.GuiaPostulanteID = model.GuiaPostulanteID;
                    comentarioExistente.Fortalezas = model.Fortalezas;
                    comentarioExistente.InformRetorno = model.InformRetorno;
                    comentarioExistente.PuntoDeVista = model.PuntoDeVista;
                    comentariosListas.Add(comentarioExistente);

                }
                else
                {
                    comentariosListas.Add(model);
                }

                comentarios = JsonConvert.SerializeObject(comentariosListas);
            }
            else
            {
                nuevaListaComentarios.Add(model);
                comentarios = JsonConvert.SerializeObject(nuevaListaComentarios);
            }
                guia.Comentario = comentarios;
                guiapostulantesRepository.GuardarGuiaPostulante(guia, User.Identity.GetUserId());

           
            return GuardarAndSiguienteEjemplo(model.GuiaPostulanteID, guia.InstitucionPostulanteID, criterioSeleccionado);

        }



        public ViewResult GuiaInstitucion(int InstitucionPublicaID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda)
        {
            {
                // Matches on InstitucionID, the institution itself, rather than on the postulation
                // id the other actions use. It takes the first match, then lists that
                // postulation's rows for its award in the Index view.
                InstitucionPostulante InstitucionPostulante = InstitucionPostulanteRepository.InstitucionPostulantes
                                .FirstOrDefault(x => x.InstitucionID == InstitucionPublicaID);

               var guias = guiapostulantesRepository.GuiaPostulantes
                    .Where(x => x.PremioID == InstitucionPostulante.PremioID
                    && x.InstitucionPostulanteID == InstitucionPostulante.InstitucionPostulanteID);

                var criteriosPremio = guias.Select(x => x.CriterioID).Distinct();

                List<Criterio> criterios = new List<Criterio>();
                GuiaPostulantes ejemplo = new GuiaPostulantes();

                return View("Index", guias);
            }
        }

        /// <summary>
        /// Renders the _editarEjemplo partial for one guide row. The evidence list holds every open
        /// evidence of the row's institution, not only of this row, newest first.
        /// </summary>
        public ActionResult EditarEjemplo(int id, int guiaPostulanteID)
        {
            GuiaPostulantes ejemplo = guiapostulantesRepository.GuiaPostulantes
                .FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            var evidencia = EvidenciaRepository.Evidencias
                .Where(x => x.InstitucionPostulanteID == ejemplo.InstitucionPostulanteID && x.Estado == null)
                .OrderByDescending(x => x.FechaAgregada).ToList();

            ViewBag.evidencias = evidencia;

            return PartialView("_editarEjemplo", ejemplo);
        }

        /// <summary>
        /// Shows one score row together with every comment its evaluator wrote on the examples of
        /// the same subcriterion and institution. ValidateInput(false) lets the message texts carry
        /// markup. A vista of "POST" selects the post-visit view; any other value selects the
        /// pre-visit one.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult puntuarSubCriterio(int GuiaPostulantePuntuacionID, string criterioID ,string vista,string mensaje = "", string texto = "", string tipo = "")
        {


            GuiaPostulantePuntuacion gpp = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.FirstOrDefault(x => x.GuiaPostulantePuntuacionID == GuiaPostulantePuntuacionID);
            var listaGuias = guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == gpp.SubCriterioID && x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == gpp.InstitucionPostulanteID);
            List<ComentariosEvaluadoresViewModel> comentarios = new List<ComentariosEvaluadoresViewModel>();

            foreach (var item in listaGuias)
            {
                if (!string.IsNullOrEmpty(item.Comentario))
                {
                    var comentariosListas = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(item.Comentario);
                    // Comments are taken from each row's JSON and tagged with that row's Ejemplo
                    // text, so the view can show which example each belongs to.
                    var comentariosEvaluador = comentariosListas.Where(x => x.EvaluadorID == gpp.EvaluadorID);

                    foreach (var comentario in comentariosEvaluador)
                    {
                        comentario.Ejemplo = item.Ejemplo;
                        comentarios.Add(comentario);
                    }

                }
            }


            // criterioID may be a criterion code or a numeric id. A code match is tried first,
            // then the id compared as text, so "3" matches CriterioID 3.
            ViewBag.criterio = listaGuias.FirstOrDefault(x => x.CriterioCodigo == criterioID);

            if (ViewBag.criterio == null)
            {
                ViewBag.criterio = listaGuias.FirstOrDefault(x => x.CriterioID.ToString() == criterioID);
            }


            ViewBag.comentarios = comentarios;
            // The optional message, text and type arrive through redirects and are bundled for the
            // view's notification.
            Mensajes model = new Mensajes { mensaje = mensaje, texto = texto, tipo = tipo };
            ViewBag.mensaje = model;

            ViewBag.NombreIp = ip.InstitucionNombre;

            if (vista == "POST")
            {
                return View("PuntuarSubCriterioPostVisita", gpp);
            }
            else { 
                return View("PuntuarSubCriterio", gpp);
            }

        }

        /// <summary>
        /// Streams one evidence file inline by id. Only the file name is kept from the stored path,
        /// so the file is looked up directly under ~/Evidencias.
        /// </summary>
        [HttpGet]
        public ActionResult VerEvidencia(int id)
        {
            string archivo = Path.GetFileName(EvidenciaRepository.GetEvidenciaById(id).RutaEvidencia);

            string path = Server.MapPath("~/Evidencias/");
            string filePath = path + archivo;

            if (System.IO.File.Exists(path + archivo))
            {
                string extension = System.IO.Path.GetExtension(archivo);
                extension = extension.ToLower();
                // The extension is compared in lowercase. .jpg and .png are sent as image/jpeg,
                // and every other extension as application/pdf.
                if (extension == ".jpg" || extension == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + archivo);
                    return File(filePath, "image/jpeg");
                }
                else {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + archivo);
                    return File(filePath, "application/pdf");
                }
               
            }
            else
            {
                // A missing file renders NoExiste with ViewBag.error set.
                ViewBag.error = true;
                return View("NoExiste");
            }
        }

        /// <summary>
        /// Streams an institution's current report inline: the newest record by UltimaActualizacion
        /// whose Estado is null. A missing record, institution or file each renders NoExiste; only
        /// the missing file also sets ViewBag.error.
        /// </summary>
        public ActionResult VerMemoria(int InstitucionPostulanteID)
        {

            MemoriaGuiaPostulante memoria = MemoriaGuiaPostulanteRepository.Memorias.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Estado == null)
                .OrderByDescending(x => x.UltimaActualizacion).FirstOrDefault();

            if (memoria == null)
            {
                return View("NoExiste");
            }
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);

            if (ip == null)
            {
                return View("NoExiste");
            }
            if (memoria != null)
            {
                string path = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);

                if (System.IO.File.Exists(path))
                {
                    var extension = System.IO.Path.GetExtension(path);
                    var nombreAr = System.IO.Path.GetFileName(path);


                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreAr);
                    // Served as PDF whatever the file's extension.
                    return File(path, "application/pdf");

                }
                else
                {
                    ViewBag.error = true;
                }



            }

            return View("NoExiste");

        }


        /// <summary>
        /// Loads one guide row for editing and fills the five dropdowns with its current
        /// selections. Both date fields show the current time rather than stored values.
        /// </summary>
        public ViewResult EditarGuiaPostulante(int id)
        {
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(p => p.GuiaPostulanteID == id);

            ViewBag.FechaCreada = DateTime.Now.ToString();

            ViewBag.FechaModificada = DateTime.Now.ToString();

            PoblarGuiasDropDownList(guiapostulante.GuiaID);
            PoblarPremioDropDownList(guiapostulante.PremioID);
            PoblarEjemploDropDownList(guiapostulante.EjemploID);
            PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
            PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);

            return View(guiapostulante);
        }

        /// <summary>
        /// Saves an edited guide row after storing any uploaded evidence files. Files go under
        /// ~/Evidencias/&lt;institution name&gt;/ with a new GUID prefix. If any file is rejected,
        /// the messages go to TempData and the form is shown again without saving the row.
        /// </summary>
        [HttpPost]
        public ActionResult EditarGuiaPostulante(GuiaPostulantes guiapostulante, List<HttpPostedFileBase> Evidencias)
        {
            if (ModelState.IsValid)
            {
                string FileNameAndPath = string.Empty;

                var ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(guiapostulante.InstitucionPostulanteID);
               
                if (Evidencias != null)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var ev in Evidencias)
                        {
                            if (ev != null)
                            {
                                int imageSize = ev.ContentLength;

                                // Accepted sizes run from 1 to 3,999,999 bytes; an empty or larger
                                // file adds a size message.
                                if (ev != null && imageSize < (4000000) && imageSize > 0)
                                {
                                    FilePath fp = new FilePath();
                                    fp.FileName = Path.GetFileName(ev.FileName);
                                    fp.Extension = Path.GetExtension(ev.FileName);
                                    string ext = Path.GetExtension(ev.FileName);

                                    string guid = Guid.NewGuid().ToString();

                                    // The extension check is case-insensitive through ToUpper, so
                                    // .Pdf and .PDF both pass.
                                    if (ext.ToUpper() == ".JPG" || ext.ToUpper() == ".JPEG" || ext.ToUpper() == ".PNG"
                                        || ext.ToUpper() == ".DOC" || ext.ToUpper() == ".DOCX" || ext.ToUpper() == ".PDF" || ext.ToUpper() == ".MP4" || ext.ToUpper() == ".MEPG-4")
                                    {
                                        string archivocarpeta = Server.MapPath("~/Evidencias/" + ip.InstitucionNombre);

                                        System.IO.Directory.CreateDirectory(archivocarpeta);
                                        // Each accepted file overwrites guiapostulante.Evidencia,
                                        // so after several uploads the row keeps only the path of
                                        // the last one.
                                        FileNameAndPath = Path.Combine(archivocarpeta + '/' + guid + "_" + fp.FileName);
                                        guiapostulante.Evidencia = FileNameAndPath;
                                        ev.SaveAs(FileNameAndPath);
                                       
                                    }
                                    else
                                    {
                                        sb.AppendLine(String.Format("El tipo de archivo seleccionado no es valido. Nombre de Archivo {0}.", ev.FileName));
                                    }

                                }
                                else
                                {
                                    sb.AppendLine(String.Format("El archivo {0}, tiene un tamano mayor a lo permitido.", ev.FileName));
                                }
                            }
                        }

                        // Any collected message means at least one file was rejected. The
                        // dropdowns are refilled because the redisplayed form needs them on every
                        // render.
                        if (sb.Length > 0)
                        {
                            TempData["message"] = sb.ToString();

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
                        // A DataException from the upload block is reported as an image-type error
                        // in both ModelState and TempData, and the form is shown again.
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

                // guardar en la base de datos
                guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());

                // On success the user returns to the institution's guide listing, keyed by the
                // institution id that GuiaInstitucion expects.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiapostulante.GuiaPostulanteID);
               return RedirectToAction("GuiaInstitucion", new { InstitucionPublicaID = ip.InstitucionID});
            }
            else
            {
                //there is something wrong with the data values
                PoblarGuiasDropDownList(guiapostulante.GuiaID);
                PoblarPremioDropDownList(guiapostulante.PremioID);
                PoblarEjemploDropDownList(guiapostulante.EjemploID);
                PoblarEquipoPostulacionesDropDownList(guiapostulante.EquipoEvaluadorID);
                PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);

                // Invalid model state shows the form again with refilled dropdowns and a generic
                // message.
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(guiapostulante);
            }
        }

        /// <summary>
        /// Opens the edit view with an empty entity and no dropdown selections, so creating and
        /// editing share one form.
        /// </summary>
        public ViewResult CrearGuiaPostulante()
        {
            PoblarGuiasDropDownList();
            PoblarPremioDropDownList();
            PoblarEjemploDropDownList();
            PoblarEquipoPostulacionesDropDownList();
            PoblarPremioPersonaDropDownList();

            ViewBag.FechaCreada = DateTime.Now.ToString();

            ViewBag.FechaModificada = DateTime.Now.ToString();

            return View("EditarGuiaPostulante", new GuiaPostulantes());
        }

        /// <summary>
        /// Each Poblar helper puts a SelectList of active (Estado true) records into ViewBag under
        /// the key the form binds to, marking the given value as selected. The optional parameter
        /// leaves nothing selected when creating.
        /// </summary>
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            var guiaQry = guiapostulantesRepository.Guia.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.GuiaID = new SelectList(guiaQry, "GuiaID", "Descripcion", guiaSeleccionado);

        }

        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            IQueryable<Premio> PremioQry = guiapostulantesRepository.Premio.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.PremioID = new SelectList(PremioQry, "PremioID", "Descripcion", premioSeleccionado);
        }

        private void PoblarEjemploDropDownList(object ejemploSeleccionado = null)
        {
            IQueryable<Ejemplo> EjemploQry = guiapostulantesRepository.Ejemplos.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.EjemploID = new SelectList(EjemploQry, "EjemploID", "Descripcion", ejemploSeleccionado);
        }

        /// <summary>
        /// Team assignments have no description here, so their id serves as both value and text.
        /// The ViewBag key is EquipoPostulacionesID even though the value field is
        /// EquipoEvaluadorID.
        /// </summary>
        private void PoblarEquipoPostulacionesDropDownList(object EquipoEvaluadorSeleccionado = null)
        {
            IQueryable<EquipoEvaluador> EquipoInstitucionQry = guiapostulantesRepository.EquipoEvaluador.Where(e => e.Estado == true).OrderBy(e => e.EquipoEvaluadorID);
            ViewBag.EquipoPostulacionesID = new SelectList(EquipoInstitucionQry, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoEvaluadorSeleccionado);
        }

        /// <summary>
        /// Award persons are likewise listed by id for both value and text, ordered by that id.
        /// </summary>
        private void PoblarPremioPersonaDropDownList(object premioPersonaSeleccionado = null)
        {
            IQueryable<PremioPersonas> PremioPersonaQry = guiapostulantesRepository.PremioPersonas.Where(e => e.Estado == true).OrderBy(e => e.PremioPersonaID);
            ViewBag.PremioPersonaID = new SelectList(PremioPersonaQry, "PremioPersonaID", "PremioPersonaID", premioPersonaSeleccionado);
        }

       /// <summary>
       /// Runs the per-criterion scoring procedure for one award and institution with Npgsql
       /// parameters and stores the materialized rows in resultCriterio for the caller to read.
       /// </summary>
       private void PuntuacionesTotales(int premioId, int institucionId)
        {
            NpgsqlParameter p1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter p2 = new NpgsqlParameter("@institucionid", institucionId);

            resultCriterio = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", p1, p2).ToList();
        }

        /// <summary>
        /// Same call pattern for subcriterion totals, stored in result.
        /// </summary>
        private void PuntuacionesTotalesSubCriterios(int premioId, int institucionId)
        {
            NpgsqlParameter p1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter p2 = new NpgsqlParameter("@institucionid", institucionId);

            result = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("EXEC sp_CalcularPuntuacionSubCriterios @premioID, @institucionid", p1, p2).ToList();
        }

        /// <summary>
        /// Same call pattern for post-visit subcriterion totals, stored in resultPostVisita.
        /// </summary>
        private void PuntuacionesTotalesSubCriteriosPostVisita(int premioId, int institucionId)
        {
            NpgsqlParameter p1 = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter p2 = new NpgsqlParameter("@institucionid", institucionId);

            resultPostVisita= db.Database.SqlQuery<sp_CalcularPuntuacionSubCriteriosPostVisita>("EXEC sp_CalcularPuntuacionSubCriteriosPostVisita @premioID, @institucionid", p1, p2).ToList();
        }

    }


}
