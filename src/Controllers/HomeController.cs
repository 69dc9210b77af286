/*
 * Serves the home page, an error page, a PDF download and a set of menu and list fragments,
 * picking which award editions (Premio rows with Estado true) each signed-in user sees. Most
 * actions load the current user through the users repository from the identity's user id. They
 * then narrow the editions by the user's role string and by any evaluator, jury or secretary
 * assignment found through the injected repositories. Premio rows are read from a context the
 * controller creates itself, while assignments come from the repositories. Index and ErrorPage
 * wrap message fields in a Models.Mensajes object for their views.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Utilities;
using ProyectoCalidad.WebUI.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class HomeController : ApplicationBaseController
    {
        /// <summary>
        /// One context per controller instance, used only for Premio queries; the assignment data
        /// comes from the injected repositories instead.
        /// </summary>
        private EFDbContext db = new EFDbContext();
        private readonly IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IEvaluadorPremioRepository EvaluadorRepository;
        private readonly IGuiaPostulantesRepository GuiaPostulanteRepository;
        private readonly IGuiaPostulantesBkRepository GuiaPostulanteBkRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly ISecretariaRepository SecretariaRepository;

        /// <summary>
        /// Only stores the eight repositories, so the dependency resolver must be able to build all
        /// of them for any Home action to run, including ones that use none.
        /// </summary>
        public HomeController(IJuradoRepository juradoRepository, IInstitucionPostulanteRepository institucionPostulanteRepository, IGuiaPostulantesRepository guiaPostulantesRepository, IGuiaPostulantesBkRepository guiaPostulantesBkRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IEvaluadorPremioRepository evaluadorRepository, ISecretariaRepository secretariaRepository, IUsuariosRepository usuarioRepository)
        {
            this.EquipoEvaluadorRepository = equipoEvaluadorRepository;
            this.EvaluadorRepository = evaluadorRepository;
            this.UsuarioRepository = usuarioRepository;
            this.InstitucionPostulanteRepository = institucionPostulanteRepository;
            this.GuiaPostulanteRepository = guiaPostulantesRepository;
            this.JuradoRepository = juradoRepository;
            this.SecretariaRepository = secretariaRepository;
            this.GuiaPostulanteBkRepository = guiaPostulantesBkRepository;
        }
        
        /// <summary>
        /// Index is guarded by UnauthorizedPostulanteAttribute, and its message fields arrive
        /// through the query string, as in the redirect from VerTablaPuntuacion. Model binding
        /// ignores case, so that redirect's premioID still fills PremioID.
        /// </summary>
        [UnauthorizedPostulanteAttribute]
        public ActionResult Index(int? PremioID, string valor, string mensaje = "", string texto = "", string tipo = "")
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // The role check is case-insensitive and matches substrings, so any role containing
            // "evaluador" or "jurado" is redirected with the incoming message fields passed along,
            // unless it comes with the no-team flag.
            if (valor != "sinequipo" && (user.Role.ToLower().Contains("evaluador") || user.Role.ToLower().Contains("jurado")))
            {
                // The anonymous object names the user's key Id, so the target action gets it as an
                // Id route value next to PremioID and the three message strings.
                return RedirectToAction("Index", "InstitucionPostulante", new { PremioID = PremioID, user.Id, mensaje, texto, tipo });
            }
            // Any role with valor "sinequipo" reaches this point. For example, an "EVALUADOR" user
            // with that flag skips the redirect and gets the view with the flag set and no message
            // object.
            if (valor != null && valor != "" && valor=="sinequipo")
            {
                ViewBag.sinequipo = true;
                return View();
            }
            // The parameters default to empty strings, so the view always receives a message
            // object, with empty fields when nothing was passed.
            Models.Mensajes msg = new Models.Mensajes();
            msg.mensaje = mensaje;
            msg.texto = texto;
            msg.tipo = tipo;
            ViewBag.mensaje = msg;
            return View();
        }

        /// <summary>
        /// A void action sends an empty response. Clearing TempData drops every pending entry, so
        /// values stored by ErrorPage are not carried to the next request.
        /// </summary>
        [AllowAnonymous]
        public void ClearTempData()
        {
            TempData.Clear();
        }
        /// <summary>
        /// ex is the text of an exception message and not an exception object, so only string
        /// matching is possible here.
        /// </summary>
        public ActionResult ErrorPage(string ex)
        {
            
            Models.Mensajes msg = new Models.Mensajes();
            // An exact match on the standard English null-reference message swaps it for a Spanish
            // "nothing found for these parameters" text. Any other text, including null, is shown
            // as it is.
            if (ex == "Object reference not set to an instance of an object.")
            {
                msg.mensaje = "No se encontró valor alguno con los parámetros indicados";
                msg.texto = "Verifique los parametros o verifique si existen registros creados unidos al parametro utilizado";
                // The message goes into TempData rather than ViewBag, so the ErrorPage view has to
                // read it from TempData.
                TempData["message"] = msg;
                return View("ErrorPage");
            }
            msg.mensaje = ex;
            msg.texto = "Contacte al departamento de coordinación del Premio";
            TempData["message"] = msg;
            return View("ErrorPage");
        }

        /// <summary>
        /// No ChildActionOnly attribute here, unlike EquiposMenu, which builds the same model, so
        /// this menu can also be requested directly.
        /// </summary>
        public ActionResult EvaluadoresMenu()
        {
            // TipoPremio is loaded eagerly because the menu reads each edition's type; only active
            // editions are listed.
            IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado == true).ToList();
            // Each type list sorts by PremioID descending and keeps three rows, projected to
            // Version and PremioID only. These lists ignore Estado, so inactive editions can
            // appear. For example, PNC ids 2, 5, 9 and 12 give 12, 9, 5.
            var pnc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PNC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
            var ppc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PPC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
            var pimp = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PIMP").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();

            var EvaluadoresMenuModels = new Models.EvaluadoresMenuModel() {
                      Premios = premios,
                      pnc=pnc,
                      ppc=ppc,
                      pimp=pimp
            };

            return PartialView(EvaluadoresMenuModels);
        }
        /// <summary>
        /// Renders the named partial with whatever secretary record the repository returns for the
        /// current user id.
        /// </summary>
        [ChildActionOnly]
        public ActionResult PostulanteMenu()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            Secretaria secretaria = SecretariaRepository.GetSecretariaByUsuarioId(user.Id);
            return PartialView("_PostulanteMenu", secretaria);
        }

        [ChildActionOnly]
        public ActionResult JuradoMenu()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // The comparison is exact and case-sensitive, so only the role "ADMIN" sees every
            // active edition here.
            if (user.Role == "ADMIN")
            {
                IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList();
                var pnc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PNC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var ppc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PPC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var pimp = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PIMP").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();

                var evaluadoresMenuModel = new Models.EvaluadoresMenuModel()
                {
                    Premios = premios,
                    pnc = pnc,
                    ppc = ppc,
                    pimp = pimp
                };

                return PartialView(evaluadoresMenuModel);
            }
            // Sorting descending before FirstOrDefault picks the jury assignment with the highest
            // PremioID, so a juror in several editions gets a menu for just one.
            Jurado jurado = JuradoRepository.Jurado.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.UsuarioId == user.Id);
            if (jurado != null)
            {
                // Narrows the active editions to the assigned one; if that edition is inactive the
                // list is empty, while the three type lists below are still filled.
                IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado == true && jurado.PremioID == p.PremioID).ToList();
                var pnc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PNC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var ppc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PPC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var pimp = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PIMP").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();

                var evaluadoresMenuModel = new Models.EvaluadoresMenuModel()
                {
                    Premios = premios,
                    pnc = pnc,
                    ppc = ppc,
                    pimp = pimp
                };

                return PartialView(evaluadoresMenuModel);
            }

            // The secretary lookup runs only when the user has no jury row, and it also takes the
            // assignment with the highest PremioID.
            Secretaria secretaria = SecretariaRepository.Secretarias.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.UsuarioID == user.Id);
            if (secretaria != null)
            {
                IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado == true && secretaria.PremioID == p.PremioID).ToList();

                var pnc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PNC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var ppc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PPC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
                var pimp = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PIMP").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();

                var evaluadoresMenuModel = new Models.EvaluadoresMenuModel()
                {
                    Premios = premios,
                    pnc = pnc,
                    ppc = ppc,
                    pimp = pimp
                };

                return PartialView(evaluadoresMenuModel);
            }
            // A user who is neither admin, juror nor secretary gets the partial with no model.
            return PartialView();
        }
                
        [ChildActionOnly]
        public ActionResult PuntuacionPorEvaluadores(int PremioID)
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            List<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList();

            // Unlike Index, this check is case-sensitive and uses uppercase substrings. A
            // "SECRETARIA-JURADO" role contains "JURADO" and so enters the jury branch below.
            if (user.Role.Contains("EVALUA"))
            {
                List<EvaluadorPremio> evaluadores = EvaluadorRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id && x.PremioID == PremioID).ToList();
                // The evaluator rows are already filtered to PremioID, so the result holds at most
                // that one edition. It is empty when the edition is inactive or the user is not
                // assigned to it.
                var items = premios.Where(x => evaluadores.Any(e => e.PremioID.Equals(x.PremioID))).ToList();
                ViewBag.user = user;
                return PartialView(items);
            }
            if (user.Role.Contains("JURADO"))
            {
                Jurado jurado = JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == user.Id && x.PremioID == PremioID);
                if (jurado != null)
                {
                    var items = premios.Where(x => x.PremioID == jurado.PremioID).ToList();
                    ViewBag.user = user;
                    return PartialView(items);
                }
            }
            
            // Reached by other roles and by jurors with no row for PremioID. They get every active
            // edition, and ViewBag.user is not set on this path.
            return PartialView(premios);
        }
        
        [ChildActionOnly]
        public ActionResult PremiosPostulantes()
        {
            // Lists every active edition regardless of role; the user is passed so the partial can
            // adapt per user.
            IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList();
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            ViewBag.user = user;
            return PartialView(premios);
        }
        
        [ChildActionOnly]
        public ActionResult PremiosPostulantesPorEvaluadores()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            List<EvaluadorPremio> evaluadores = EvaluadorRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).ToList();
            // The first ToList runs the active-edition query, so the Any over the in-memory
            // evaluator list runs in memory instead of being translated by Entity Framework. The
            // result is the active editions this evaluator is assigned to.
            List<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList().Where(x => evaluadores.Any(e => e.PremioID.Equals(x.PremioID))).ToList();
            ViewBag.user = user;
            return PartialView(premios);
        }
        [ChildActionOnly]
        public ActionResult PremiosPostulantesPorJurado()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // There is no ordering before FirstOrDefault, so which row a juror with several
            // editions gets depends on the store's order, unlike JuradoMenu.
            Jurado jurado = JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == user.Id);
            List<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList();
            if (jurado != null)
            {
                var items = premios.Where(x => x.PremioID == jurado.PremioID).ToList();
                ViewBag.user = user;
                return PartialView(items);
            }

            // As in JuradoMenu, a secretary assignment is looked up only when no jury row exists,
            // taking the highest PremioID.
            Secretaria secretaria = SecretariaRepository.Secretarias.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.UsuarioID == user.Id);
            if (secretaria != null)
            {
                var items = premios.Where(x => x.PremioID == secretaria.PremioID).ToList();
                ViewBag.user = user;
                return PartialView(items);
            }

            // With neither assignment, the partial gets no model and no ViewBag.user.
            return PartialView();
        }

        [ChildActionOnly]
        public ActionResult ReportePorPremio()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            ViewBag.user = user;
            List<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado).ToList();
            // Any role containing "EVALUA" gets the active editions it is assigned to. The
            // assignment rows are passed as well, so the partial can show per-edition evaluator
            // data.
            if (user.Role.Contains("EVALUA"))
            {
                var evaluadores = EvaluadorRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).ToList();
                var items = premios.Where(x => evaluadores.Any(e => e.PremioID.Equals(x.PremioID))).ToList();
                ViewBag.evaluador = evaluadores;               
                return PartialView(items);
            }
            // This is an exact comparison, unlike the substring checks above, so
            // "SECRETARIA-JURADO" does not enter this branch. ViewBag.jurado is set even when the
            // lookup returns null.
            if (user.Role == "JURADO")
            {
                Jurado jurado = JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == user.Id);
                ViewBag.jurado = jurado;
                if (jurado != null)
                {
                    var items = premios.Where(x => x.PremioID == jurado.PremioID).ToList();
                    return PartialView(items);
                }
            }

            // Only this exact role uses the secretary assignment here. A secretary with no row,
            // like a juror with none, falls through to the full list.
            if (user.Role == "SECRETARIA-JURADO")
            {
                Secretaria secretaria = SecretariaRepository.Secretarias.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.UsuarioID == user.Id);
                ViewBag.secretaria = secretaria;
                if (secretaria != null)
                {
                    var items = premios.Where(x => x.PremioID == secretaria.PremioID).ToList();
                    return PartialView(items);
                }
            }
            // The fallback shows every active edition to all other roles and to jury or secretary
            // users without an assignment.
            return PartialView(premios);
        }

        /// <summary>
        /// Builds the same menu model as EvaluadoresMenu: active editions plus the three highest
        /// PremioID rows of each type, but it can only be rendered as a child action.
        /// </summary>
        [ChildActionOnly]
        public ActionResult EquiposMenu()
        {
            IEnumerable<Premio> premios = db.Premio.Include(p => p.TipoPremio).Where(p => p.Estado == true).ToList();
            var pnc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PNC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
            var ppc = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PPC").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();
            var pimp = db.Premio.OrderByDescending(x => x.PremioID).Where(a => a.TipoPremio.Siglas == "PIMP").Take(3).Select(d => new { d.Version, d.PremioID }).ToList();

            var evaluadoresMenuModel = new Models.EvaluadoresMenuModel()
            {
                Premios = premios,
                pnc = pnc,
                ppc = ppc,
                pimp = pimp
            };

            return PartialView(evaluadoresMenuModel);
        }
        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";
            return View();
        }
        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";
            return View();
        }
        
        /// <summary>
        /// Renders the header button partial with no model; the view receives nothing from the user
        /// lookup.
        /// </summary>
        [ChildActionOnly]
        public ActionResult GetMenuButton()
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            return PartialView("_headerButton");
        }

        
        /// <summary>
        /// The breadcrumb partial reads the controller name, view name and optional edition id from
        /// ViewBag; premioID may be null.
        /// </summary>
        [ChildActionOnly]
        public ActionResult Breadcrumb(string controllerName, string viewName, int? premioID)
        {
            ViewBag.controlador = controllerName;
            ViewBag.vista = viewName;
            ViewBag.premioid = premioID;            
            return PartialView("_Breadcrumb");
        }

        /// <summary>
        /// premioID is used only to return to the same edition's Home page when the document is
        /// missing.
        /// </summary>
        public ActionResult VerTablaPuntuacion(int premioID)
        {
            // MapPath turns the application-relative path into a physical server path, so the file
            // is looked up on the server's disk.
            string fullPath = Server.MapPath("~/Referencias/TablaPuntuacion.pdf");
            if (System.IO.File.Exists(fullPath))
            {
                // An inline disposition asks the browser to display the PDF rather than save it;
                // the suggested name has no extension.
                Response.AddHeader("Content-Disposition", "inline; filename=TablaDePuntuación");
                return File(fullPath, "application/pdf");
            }
            // When the file is absent, the user returns to Home for the same edition with a
            // warning message instead of an error.
            return RedirectToAction("Index", "Home", new { premioID = premioID, tipo = "warning", mensaje = "Documento no encontrado", texto = "El documento que busca no existe en el servidor" });
        }
    }
}
