/*
 * Serves the award reporting pages of an MVC site. Each action finds an active award or checks the
 * caller's role, gathers applicant institutions through the injected repositories, and either
 * passes lists or score totals to its view or redirects to Home with a message. Scores come from
 * stored procedures run through the controller's own EFDbContext by four private helpers. Each
 * helper overwrites one list field instead of returning a value, so a caller must read that field
 * before the next call replaces it. The Filtra actions put drop-down lists into ViewBag, and the
 * [HttpPost] actions run the matching filtered queries.
 */
using ProyectoCalidad.Domain.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Concrete;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.WebUI.Models;
using Npgsql;
using System.Data;
using ProyectoCalidad.WebUI.Infrastructure;
using System.Net.Mail;
using System.Linq.Expressions;
using System.Data.Entity;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user. Finer role checks are done by hand inside the
    /// actions, by reading ApplicationUser.Role, the Aspirante flag and Jurado records.
    /// </summary>
    [Authorize]
    public class ReportesController : Controller
    {
        private readonly IPremioRepository premioRepository;
        private readonly IGuiaRepository guiaRepository;
        private readonly IEvidenciasRepository evidenciasRepository;
        private readonly IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        /// <summary>
        /// This field and InstitucionPostulanteRepository below share a type but are filled from
        /// separate constructor parameters. The filter, drop-down and per-institution report code
        /// reads this one, while most scoring actions read the other, and
        /// PuntuacionTotalPorInstitucion uses both.
        /// </summary>
        private readonly IInstitucionPostulanteRepository institucionPostulanteRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly IEvaluadorPremioRepository EvaluadorRepository;
        private readonly ITipoPremioRepository tipoPremioRepository;
        private readonly IHistoriaPremioRepository historiapremioRepository;
        private readonly IGuiaPostulantesRepository guiaPostulantesRepository;
        private readonly IEjemplosRepository ejemplosRepository;
        private readonly ICategoriaReconocimientoRepository categoriaReconocimientoRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private readonly IInstitucionPublicaRepository InstitucionPublicaRepository;
        
        private readonly IEquiposRepository EquipoRepository;
        private readonly IGuiaPostulantePuntuacionPimpRepository GuiaPostulantePuntuacionPimpRepository;
        private readonly IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        private const int defaultPageSize = 10;
        /// <summary>
        /// Context used only for the raw stored-procedure calls in the private helpers. It is
        /// created with the controller, so any setting changed on it, such as CommandTimeout,
        /// carries over to every later call made by the same controller instance.
        /// </summary>
        EFDbContext db = new EFDbContext();
        /// <summary>
        /// These four lists are output slots for the private procedure helpers: each helper assigns
        /// a new list to one of them, and callers read it immediately afterwards. They start empty,
        /// so reading one before its helper has run gives no rows.
        /// </summary>
        List<sp_CalcularPuntuacionPremio> resultado = new List<sp_CalcularPuntuacionPremio>();
        List<sp_CalcularPuntuacionSubCriterios> resultadoPreliminar = new List<sp_CalcularPuntuacionSubCriterios>();
        List<sp_CalcularPuntuacionTotalEvaluador> calculoTotalEvaluador = new List<sp_CalcularPuntuacionTotalEvaluador>();
        List<sp_CalculoPuntuacion> Puntuacion = new List<sp_CalculoPuntuacion>();
        public int PageSize = 4;

        /// <summary>
        /// Receives every repository by injection and only stores them; no repository is queried
        /// until an action runs.
        /// </summary>
        public ReportesController(IPremioRepository premioRepo, IGuiaRepository GuiaRepo, IEvidenciasRepository evidenRepo, IEquipoEvaluadorRepository equipoEvaluadorrepo, IEvaluadorPremioRepository evaluadorPremio, IInstitucionPostulanteRepository instpostu, IJuradoRepository juradoRepository, ITipoPremioRepository tipoPremio, IHistoriaPremioRepository historiapre,
            IGuiaPostulantesRepository guiapostu, IEjemplosRepository ejemplore, ICategoriaReconocimientoRepository catereco, IGuiaPostulantePuntuacionPimpRepository guiaPostulantePuntuacionPimpRepository, IUsuariosRepository usuarioRepository, IGuiaPostulantePuntuacionRepository  guiaPostulantePuntuacionRepository,
            IInstitucionPostulanteRepository institucionPostulanteRepo, IJuradoInstitucionRepository juradoInstitucionRepository,  IInstitucionPublicaRepository institucionPublicaRepository, IEquiposRepository equipoRepository)
        {

            this.premioRepository = premioRepo;
            this.guiaRepository = GuiaRepo;
            this.evidenciasRepository = evidenRepo;
            this.EquipoEvaluadorRepository = equipoEvaluadorrepo;
            this.institucionPostulanteRepository = instpostu;
            this.tipoPremioRepository = tipoPremio;
            this.historiapremioRepository = historiapre;
            this.guiaPostulantesRepository = guiapostu;
            this.ejemplosRepository = ejemplore;
            this.EvaluadorRepository = evaluadorPremio;
            this.categoriaReconocimientoRepository = catereco;
            this.UsuarioRepository = usuarioRepository;
            this.InstitucionPostulanteRepository = institucionPostulanteRepo;
            this.JuradoRepository = juradoRepository;
            this.JuradoInstitucionRepository = juradoInstitucionRepository;
            this.InstitucionPublicaRepository = institucionPublicaRepository;
            this.EquipoRepository = equipoRepository;
            this.GuiaPostulantePuntuacionPimpRepository = guiaPostulantePuntuacionPimpRepository;
            this.GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
        }



        /// <summary>
        /// Renders the reports landing view with no model.
        /// </summary>
        public ActionResult Index()
        {
           

            return View();
        }

        /// <summary>
        /// Lists institutions of the active award for this type that are not yet assigned to a
        /// jury, together with the existing assignments. The PIMP branch is tested first, so an
        /// ADMIN asking for PIMP gets the PIMP list. Any other siglas from a non-admin, or no
        /// active award, renders the view without a model.
        /// </summary>
        public ActionResult UnidadesAsignadas(string siglas)
        {
           

            // Null when no award of this type is active, which skips both branches below.
            Premio premio = premioRepository.Premio.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado == true);
            ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

            if (premio != null)
            {
                if (siglas == "PIMP")
                {
                    ViewBag.titulo = "Unidades";
                    List<InstitucionPostulante> ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premio.PremioID).ToList();

                    // All active assignments are read regardless of award, so an institution
                    // assigned under any award is left out of Unidades.
                    var UnidadesAsignadas = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.Estado == true).ToList();

                    UnidadesAsignadasModel model = new UnidadesAsignadasModel
                    {
                        UnidadesAsignadas = UnidadesAsignadas,
                        Unidades = ip.Where(x => UnidadesAsignadas.All(a => a.InstitucionPostulanteID != x.InstitucionPostulanteID)).ToList()
                    };
                    return View(model);
                }
                // An ADMIN enters this branch for any siglas other than PIMP.
                if (siglas == "PNC" || usuario.Role == "ADMIN")
                {
                    ViewBag.titulo = "Memorias";
                    // Only applicants whose Estado contains DELIBER are candidates, and
                    // assignments are limited to this award.
                    List<InstitucionPostulante> ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premio.PremioID && x.Estado.Contains("DELIBER")).ToList();

                    var UnidadesAsignadas = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.Estado == true && x.PremioID == premio.PremioID).ToList();

                    List<puntuacionTotalPIMP> modelPuntuacionTotal = new List<puntuacionTotalPIMP>();
                    List<InstitucionPostulante> instituciones = new List<InstitucionPostulante>();
                    foreach (InstitucionPostulante item in ip)
                    {
                        // Refills Puntuacion for this institution; it has to be read before the
                        // next iteration replaces it.
                        sp_CalculoPuntuacion(premio.PremioID, item.InstitucionPostulanteID);
                        foreach (sp_CalculoPuntuacion p in Puntuacion)
                        {
                            
                            // The test uses the sum of all rows, not the current row p, so it
                            // gives the same answer for every row; the All check stops a second
                            // add once the ID is listed. Convert.ToInt32 rounds to the nearest
                            // integer with ties to even: rows 120.25 and 130.25 sum to 250.5,
                            // round to 250 and fail, while 250.6 rounds to 251 and passes. An
                            // institution whose procedure returns no rows is never added.
                            if (Convert.ToInt32(Puntuacion.Sum(x => x.PuntuacionTotal)) > 250 && instituciones.All(x => x.InstitucionPostulanteID != p.InstitucionPostulanteID))
                            {
                                instituciones.Add(item);
                            }
                        }
                    }
                    UnidadesAsignadasModel unidades = new UnidadesAsignadasModel
                    {
                        UnidadesAsignadas = UnidadesAsignadas,
                        Unidades = instituciones.Where(x => UnidadesAsignadas.All(a => a.InstitucionPostulanteID != x.InstitucionPostulanteID)).ToList()
                    };
                    return View(unidades);
                }
            }

            return View();
        }


        /// <summary>
        /// For the active PIMP award, lists all its applicants. Any other siglas, or no active
        /// award, renders the view without a model.
        /// </summary>
        public ActionResult ConsideracionesFinales(string siglas)
        {
            Premio premio = premioRepository.Premio.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado == true);
            if (premio != null)
            {
                if (siglas == "PIMP")
                {
                    // Passed as a query that runs when the view enumerates it.
                    var instituciones = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x=>x.PremioID == premio.PremioID);
                    return View(instituciones);
                }
            }
            
            return View();
        }

      

        /// <summary>
        /// Runs the award-wide score procedure into resultado. An empty result redirects to Home
        /// with a warning saying the award is not selected. Otherwise the rows go to the view, with
        /// the award's applicants in ViewBag.ip.
        /// </summary>
        public ActionResult PuntuacionTotal(int premioID)
       {

            PuntuacionesTotalesPremio(premioID);

            if (!resultado.Any())
            {
                ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                return RedirectToAction("Index", "Home", new { premioId = premioID, mensaje = "Premio no seleccionado", texto = "Necesita seleccionar el premio para poder procesar la información", tipo = "warning" });
            }
            List<InstitucionPostulante> ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premioID).ToList();
            ViewBag.ip = ip;
            return View(resultado);
        }

        /// <summary>
        /// Chooses which applicants a user sees, each with a score total. Assigned evaluators see
        /// their team's active assignments, non-president jurors see their active jury assignments
        /// for the award, and any other user with a userID sees all applicants of PremioID. Without
        /// a userID it returns the award's applicants, or every applicant when PremioID is also
        /// absent. The message parameters reach the view through ViewBag.mensaje.
        /// </summary>
        public ActionResult SeleccionInstitucion(int? page, string Busqueda, int? PremioID, string userID, string mensaje = "", string texto = "", string tipo = "")
        {
            // A caller may only ask for their own userID; any other non-null value gets 403 before
            // anything is read. A null userID passes this check and skips all role-specific
            // branches.
            if (userID != null && userID != User.Identity.GetUserId()) { return new HttpStatusCodeResult(403); }
            List<InstitucionPostulante> ip = InstitucionPostulanteRepository.InstitucionPostulantes.ToList();
            Jurado jurado = JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == userID);
            Mensajes model = new Mensajes()
            {
                mensaje = mensaje,
                tipo = tipo,
                texto = texto
            };
            List<Organismo> organismo = new List<Organismo>();
            // Collects the public-institution record for each applicant by its InstitucionID.
            // Applicants that share an institution add it more than once, and applicants with no
            // match are skipped.
            foreach (InstitucionPostulante item in ip)
            {
                var ul = InstitucionPublicaRepository.Instituciones.OrderByDescending(x => x.OrganismoID).FirstOrDefault(x => x.OrganismoID == item.InstitucionID);
                if (ul != null)
                {
                    organismo.Add(ul);
                }
            }
            ViewBag.mensaje = model;
            ViewBag.organismo = organismo;
            if(userID != null)
            {
                ApplicationUser usuario = UsuarioRepository.GetUsuariosById(userID);
                // Evaluator roles are handled entirely in this block and every path returns, so
                // they never reach the juror list or the fallback list.
                if (usuario.Role == "EVALUADOR-INTERNO" || usuario.Role == "EVALUADOR-EXTERNO" || usuario.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    
                    // Aspirant evaluators are sent back to Home instead of seeing any list.
                    if(!usuario.Aspirante)
                    {
                        EvaluadorPremio evaluador = EvaluadorRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == userID && x.PremioID == PremioID);
                        ViewBag.evaluador = evaluador;
                        // Without an evaluator record for this award, the view renders with no
                        // model and ViewBag.evaluador is null.
                        if (evaluador == null)
                        {
                            return View();
                        }

                        Equipos equipo = EquipoRepository.GetEquipoById(evaluador.EquipoID);
                        ViewBag.equipo = equipo;
                        ViewBag.ee = EquipoEvaluadorRepository.EquipoEvaluador.ToList();
                        ViewBag.organismo = organismo;
                        // Without a team, the user is redirected to Home with valor=sinequipo in
                        // the route values.
                        if (equipo == null)
                        {
                            ViewBag.sinequipo = "sinequipo";
                            return RedirectToAction("Index", "Home", new { valor = "sinequipo" });
                        }

                        // Only active assignments of the evaluator's team are counted.
                        var equipoEvaluador =
                            EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID == equipo.EquipoID && x.Estado == true);
                        var gp = new List<InstitucionPostulante>();
                        var nuevo = new List<PuntuacionTotalPorInstitucion>();

                        foreach (var item in equipoEvaluador)
                        {
                            // ul is null when the assignment points to a missing applicant, and
                            // that null is still added to gp.
                            var ul = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == item.InstitucionPostulanteID);
                            gp.Add(ul);
                            // Each call replaces Puntuacion, so the total is taken right after it.
                            // For example, rows 40.5 and 60 give a Total of 100.5 for this IpID,
                            // with no rounding.
                            sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);
                            var p = new PuntuacionTotalPorInstitucion()
                            {
                                Total = Puntuacion.Sum(x => x.PuntuacionTotal),
                                IpID = item.InstitucionPostulanteID
                            };
                            nuevo.Add(p);
                        }

                        ViewBag.puntuacionTotal = nuevo;

                        return View(gp);
                    }
                    else
                    {
                        ViewBag.permiso = false;
                        return RedirectToAction("Index", "Home");
                    }
                    
                }

                
                // Only jurors who are not president get the assignment-based list. A president, a
                // user with no Jurado record, or a role other than JURADO falls through to the
                // full applicant list below.
                if (jurado != null && usuario.Role == "JURADO")
                {
                    if (jurado.Presidente == false)
                    {
                        // Obtenido mediante iqueryable porque Contains no se puede traducir a Lamda
                        IQueryable<JuradoInstitucion> instXJurado = JuradoInstitucionRepository.JuradoInstitucion.Where(x=>x.JuradoID == jurado.JuradoID && x.PremioID == PremioID && x.Estado == true);

                        List<InstitucionPostulante> institucionesJurado = new List<InstitucionPostulante>();
                        var nuevo = new List<PuntuacionTotalPorInstitucion>();

                        // ToList loads the assignments before the loop makes its own repository
                        // and procedure calls.
                        foreach (var item in instXJurado.ToList())
                        {
                            var ul = InstitucionPostulanteRepository.GetInstitucionPostulanteById(item.InstitucionPostulanteID);
                            institucionesJurado.Add(ul);
                            sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);
                            var p = new PuntuacionTotalPorInstitucion()
                            {
                                Total = Puntuacion.Sum(x => x.PuntuacionTotal),
                                IpID = item.InstitucionPostulanteID
                            };
                            nuevo.Add(p);
                        }

                        ViewBag.puntuacionTotal = nuevo;

                        return View(institucionesJurado);
                    }
                }

                // Fallback for presidents and every other non-evaluator role with a userID: all
                // applicants of PremioID, each scored the same way as above.
                List<InstitucionPostulante> institucionesPremio = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == PremioID).ToList();
                var puntuacionTotal = new List<PuntuacionTotalPorInstitucion>();

                foreach(var item in institucionesPremio)
                {
                    var ul = InstitucionPostulanteRepository.GetInstitucionPostulanteById(item.InstitucionPostulanteID);
                    sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);
                    var p = new PuntuacionTotalPorInstitucion()
                    {
                        Total = Puntuacion.Sum(x => x.PuntuacionTotal),
                        IpID = item.InstitucionPostulanteID
                    };
                    puntuacionTotal.Add(p);
                }

                ViewBag.puntuacionTotal = puntuacionTotal;
                return View(institucionesPremio);
            }

            // With no userID, returns the award's applicants as an unscored query; with no
            // PremioID either, returns every applicant of every award.
            if (PremioID.HasValue)
            {
                IQueryable<InstitucionPostulante> institucionesPremio = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == PremioID);
                return View(institucionesPremio);
            }

            return View(ip);
        }

        /// <summary>
        /// Shows the applicants of the active award with per-juror PIMP criterion totals. Score
        /// rows are loaded only for an ADMIN or a president juror, so everyone else gets the
        /// applicant list with an empty ViewBag.puntuacion.
        /// </summary>
        public ActionResult GeneralPIMP(string siglas)
        {
            Premio premio = premioRepository.Premio.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado == true);
            ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // usuario is dereferenced here, so the current user must resolve to a record.
            Jurado jurado = JuradoRepository.GetJuradoByUsuarioId(usuario.Id);
            var jurados = new List<JuradoInstitucion>();
            if(jurado != null)
            {
                var juradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion
                .Where(x => x.JuradoID == jurado.JuradoID && x.Estado == true).ToList();
            }
            else
            {
                var juradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion
               .Where(x => x.Estado == true).ToList();
            }
                
            if (premio != null)
            {
                // An ADMIN is accepted for any active award type; everyone else needs siglas PIMP.
                if (siglas == "PIMP" || usuario.Role == "ADMIN")
                {
                    
                    List<InstitucionPostulante> ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premio.PremioID).ToList();
                    var resultados = new List<GuiaPostulantePuntuacionPimp>();

                    if (jurado != null)
                    {
                        if (jurado.Presidente == true)
                        {
                            // Loads active score rows for all awards. The nested loop below keeps
                            // only the rows whose applicant is in this award's list.
                            resultados = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.Where(x => x.Estado == true).ToList();    
                        }
                    }

                    if(usuario.Role == "ADMIN")
                    {
                        resultados = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.Where(x => x.Estado == true).ToList();
                    }

                   
                    var ePuntuacion = new List<puntuacionTotalPIMP>();

                    foreach (InstitucionPostulante j in ip)
                    {
                        // Each matching score row adds its own entry, so an applicant scored by
                        // three jurors gets three entries with the same Id.
                        foreach (GuiaPostulantePuntuacionPimp jj in resultados)
                        {
                            if (j.InstitucionPostulanteID == jj.InstitucionPostulanteID)
                            {
                                // Total is the plain sum of the eight criterion scores. For
                                // example, 10, 12, 8, 9, 11, 7, 13 and 10 give 80.
                                var model = new puntuacionTotalPIMP()
                                {
                                    Total = jj.PuntuacionCriterioUno + 
                                            jj.PuntuacionCriterioDos + 
                                            jj.PuntuacionCriterioTres +
                                            jj.PuntuacionCriterioCuatro +
                                            jj.PuntuacionCriterioCinco +
                                            jj.PuntuacionCriterioSeis +
                                            jj.PuntuacionCriterioSiete +
                                            jj.PuntuacionCriterioOcho,
                                    Id = j.InstitucionPostulanteID
                                };
                                ePuntuacion.Add(model);
                            }
                               
                        }
                    }
                    

                    ViewBag.puntuacion = ePuntuacion;
                    return View(ip);
                }
            }

            return View();
        }

        /// <summary>
        /// Lists the active jury assignments of the newest active award of the given type, with a
        /// score total for each assignment computed by sp_CalculoPuntuacion for the assigned
        /// institution.
        /// </summary>
        public ActionResult GeneralPNC(string siglas)
        {
            // When several awards of this type are active, the highest PremioID wins.
            Premio premio = premioRepository.Premio.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado == true);
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            Jurado jurado = JuradoRepository.Jurado.OrderByDescending(x => x.PremioID).FirstOrDefault(x => x.UsuarioId == user.Id);
            var jurados = new List<JuradoInstitucion>();
            if (premio != null)
            {
                if (siglas == "PNC" || user.Role == "ADMIN")
                {
                    var juradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion
                    .Where(x => x.PremioID == premio.PremioID && x.Estado == true).ToList();

                    var puntuacion = new List<puntuacionTotalPIMP>();
                    var participan = new List<JuradoInstitucion>();
                    foreach (JuradoInstitucion ji in juradoInstitucion)
                    {
                        // Scoring runs once per assignment, so an institution assigned to several
                        // jurors is computed again for each of them.
                        sp_CalculoPuntuacion(premio.PremioID, ji.InstitucionPostulanteID);
                        // One entry is added per row the procedure returns, and each carries the
                        // same rounded total of all rows; no entry is added when it returns none.
                        // For example, rows of 100.4 and 50.3 add two entries, each with Total
                        // 151.
                        foreach (sp_CalculoPuntuacion item in Puntuacion)
                        {
                            var model = new puntuacionTotalPIMP()
                            {
                                Total = Convert.ToInt32(Puntuacion.Sum(x=>x.PuntuacionTotal)),
                                Id = ji.InstitucionPostulanteID,
                                Jurado = ji.Jurado
                            };
                            puntuacion.Add(model);
                        }

                    }


                    ViewBag.puntuacion = puntuacion;


                    return View(juradoInstitucion);
                }
            }
            return View();
        }

        /// <summary>
        /// Shows the per-evaluator score rows for one applicant and derives short codes from the
        /// first row's Iniciales for the view.
        /// </summary>
        public ActionResult PuntuacionPorEvaluador(int premioID, int institucionId)
        {

            CalcularPuntuacionTotalEvaluador(premioID, institucionId);
            var model = calculoTotalEvaluador;

            // With no rows, the empty fallback splits into one empty piece, which the length test
            // drops, so ViewBag.iniciales ends up empty.
            var evaluadores = (model.FirstOrDefault()?.Iniciales ?? "").Split(',').ToList();

            var ev = new List<string>();
            foreach (var e in evaluadores)
            {
                // Substring(2, 2) takes the third and fourth characters, so ABCD gives CD. Pieces
                // therefore need at least four characters, because a three-character piece passes
                // this test and Substring then throws ArgumentOutOfRangeException.
                if (e.Length > 2)
                {
                    ev.Add(e.Substring(2,2));
                }
            }

            ViewBag.iniciales = ev;
            ViewBag.ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(institucionId);

            return View(model);
        }

        /// <summary>
        /// Builds one total per applicant for the award, choosing the applicants by role: the
        /// evaluator's team assignments, a non-president juror's assignments, or otherwise the
        /// applicants whose Estado contains POSTUL or DELIBE. A branch returns only when it found
        /// applicants, so an evaluator or juror with none falls through to the next branch.
        /// </summary>
        public ActionResult PuntuacionTotalPorInstitucion(int premioID)
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            List<ReporteTotalPorInstitucion> instituciones = new List<ReporteTotalPorInstitucion>();
            
             Jurado jurado = JuradoRepository.GetJuradoByUsuarioId(user.Id);
            // Contains matches any role whose name includes EVALUADOR, unlike the exact role list
            // in SeleccionInstitucion.
            if (user.Role.Contains("EVALUADOR") )
            {
                var evaluador = EvaluadorRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == premioID);
                // Team assignments are read without an Estado or award filter, and applicants are
                // not de-duplicated, so an applicant assigned twice is reported twice.
                var equipoEvaluador = evaluador == null ? new List<EquipoEvaluador>() : EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID == evaluador.EquipoID).ToList();
                var ip = new List<InstitucionPostulante>();
                foreach (var asignacion in equipoEvaluador)
                {
                    ip.Add(institucionPostulanteRepository.GetInstitucionPostulanteById(asignacion.InstitucionPostulanteID));
                }
                if (ip.Count > 0)
                {
                    foreach (var i in ip)
                    {
                        sp_CalculoPuntuacion(premioID, i.InstitucionPostulanteID);
                        var model = new ReporteTotalPorInstitucion();
                        int total = 0;
                        // Each row is rounded by Convert.ToInt32 before it is added, with ties to
                        // even: rows 10.5 and 11.5 give 10 + 12 = 22, whereas the fallback branch
                        // below floors them to 21.
                        foreach (var x in Puntuacion)
                        {
                            total += Convert.ToInt32(x.PuntuacionTotal);
                        }
                        model.Total = total;
                        model.InstitucionPostulante = institucionPostulanteRepository.GetInstitucionPostulanteById(i.InstitucionPostulanteID);
                        instituciones.Add(model);
                    }
                    return View(instituciones);
                }
            }
            if(jurado != null)
            {
                if(jurado.Presidente == false && user.Role == "JURADO")
                {
                    IQueryable<JuradoInstitucion> juradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.JuradoID == jurado.JuradoID);
                    // Assignments are not filtered by award or Estado, but Distinct keeps each
                    // applicant once even when it is assigned repeatedly.
                    List<int> Asignadas = juradoInstitucion.Select(x => x.InstitucionPostulanteID).Distinct().ToList();
                    if (Asignadas.Count > 0)
                    {
                        foreach (var ip2 in Asignadas)
                        {
                            sp_CalculoPuntuacion(premioID, ip2);
                            var model = new ReporteTotalPorInstitucion();
                            int total = 0;
                            foreach (var x in Puntuacion)
                            {
                                total += Convert.ToInt32(x.PuntuacionTotal);
                            }
                            model.Total = total;
                            model.InstitucionPostulante = institucionPostulanteRepository.GetInstitucionPostulanteById(ip2);
                            instituciones.Add(model);
                        }
                        return View(instituciones);
                    }
                }
            }
            
            // Estado is matched by substring, so any state containing POSTUL or DELIBE qualifies.
            List<int> ipID = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premioID && (x.Estado
                    .Contains("POSTUL") || x.Estado.Contains("DELIBE"))).Select(x => x.InstitucionPostulanteID).ToList();
            if (ipID.Count > 0)
            {
                foreach (var ip in ipID)
                {
                    sp_CalculoPuntuacion(premioID, ip);
                    var model = new ReporteTotalPorInstitucion();
                    // Here Total is a decimal and each row is floored, so fractions are dropped
                    // row by row rather than rounded: 10.9 and 11.9 give 21.
                    decimal total = 0;
                    foreach (var x in Puntuacion)
                    {
                        total += Math.Floor(x.PuntuacionTotal);
                    }
                    model.Total = total;
                    model.InstitucionPostulante = institucionPostulanteRepository.GetInstitucionPostulanteById(ip);
                    instituciones.Add(model);
                }
                return View(instituciones);
            }

            // Reached with an empty list when no branch found any applicant.
            return View(instituciones);
        }
        
        /// <summary>
        /// Collects the sub-criterion score rows for each applicant in the award, one inner list
        /// per applicant that returned rows. When evaluatorID is given, only the active assignments
        /// of that evaluator's team are included. An empty collection redirects to Home with a
        /// warning instead.
        /// </summary>
        public ActionResult PuntuacionPreliminar(int premioID, int? institucionId, int? evaluadorID)
        {
            List<InstitucionPostulante> institucion = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.PremioID == premioID).ToList();

            List<List<sp_CalcularPuntuacionSubCriterios>> resultadoFinal = new List<List<sp_CalcularPuntuacionSubCriterios>>();
            if (evaluadorID != null)
            {
                // The evaluator must exist, because EquipoID is read from it on the next line.
                EvaluadorPremio evaluador = EvaluadorRepository.GetEvaluadorPremioById(evaluadorID);
                var asignadas = EquipoEvaluadorRepository.GetEquipoEvaluadorByEquipoIDActivo(evaluador.EquipoID).Select(eq => eq.InstitucionPostulanteID).ToList();
                institucion = institucion.Where(x => asignadas.Contains(x.InstitucionPostulanteID)).ToList();
                foreach (InstitucionPostulante ip in institucion)
                {
                    PuntuacionesTotalesSubCriterios(premioID, ip.InstitucionPostulanteID);
                    if (resultadoPreliminar.Count > 0)
                    {
                        // Adding the field works across iterations because each helper call
                        // assigns a fresh list from ToList, so earlier entries are not
                        // overwritten.
                        resultadoFinal.Add(resultadoPreliminar);
                    }
                }
                if (!resultadoFinal.Any())
                {
                    ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                    return RedirectToAction("Index", "Home", new { premioId = premioID, mensaje = "No existen registros", tipo = "warning" });
                }
                // ViewBag.ip holds every filtered applicant, including ones that returned no rows,
                // so its positions need not line up with resultadoFinal.
                ViewBag.ip = institucion;
                return View(resultadoFinal);
            }
            // Without evaluatorID, every applicant of the award is scored.
            foreach (InstitucionPostulante ip in institucion)
            {
                PuntuacionesTotalesSubCriterios(premioID, ip.InstitucionPostulanteID);
                if(resultadoPreliminar.Count > 0)
                {
                    resultadoFinal.Add(resultadoPreliminar);
                }
            }
            if (!resultadoFinal.Any())
            {
                ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
                return RedirectToAction("Index", "Home", new { premioId = premioID, mensaje = "No existen registros", tipo = "warning" });
            }
            ViewBag.ip = institucion;
            return View(resultadoFinal);
        }

        /// <summary>
        /// Fills ViewBag.PremioID with the award list for the filter view.
        /// </summary>
        public ActionResult FiltraInstitucion()
        {
            PopulatePremiosDropDownList();
            return View();
        }

        [HttpPost]
        public ViewResult ConsultaInstitucion(int premioID)
        {

            var premio = premioRepository.Premio.FirstOrDefault(p => p.PremioID == premioID);
            IQueryable<InstitucionPostulante> s = institucionPostulanteRepository.InstitucionPostulantes
                .Where(i => i.PremioID == premioID);

            return View(s);
        }

        // metodo para consultar las postulaciones a todos galardones
        public ActionResult FiltraPostulaciones()
        {
            PopulateTipoPremiosDropDownList();
            return View();
        }
        [HttpPost]
        public ViewResult Postulaciones(string periodo, int tipoPremioID)
        {
            IQueryable<InstitucionPostulante> s = institucionPostulanteRepository.InstitucionPostulantes
               .Where(i => i.Premio.TipoPremioID == tipoPremioID);
            return View(s);
        }

        public ActionResult FiltraGalardones()
        {
            PopulatePremiosDropDownList();
            PopulateCategoriaReconocimientoDropDownList();
            return View();
        }
        [HttpPost]
        public ViewResult Galardones(string periodo, int premioID, int categoriaID)
        {
            var s = historiapremioRepository.HistoriaPremio
                .Where(i => i.Premio.PremioID == premioID);

            return View(s);
        }

        // metodo consulta evaluadores
        public ActionResult FiltraEvaluadores()
        {
            PopulatePremiosDropDownList();
            return View();
        }
        [HttpPost]
        public ViewResult Evaluadores(string periodo, int premioID, int categoriaID)
        {
            var s = EquipoEvaluadorRepository.EquipoEvaluador
                .Where(i => i.PremioID == premioID);
            return View(s);
        }

        public ActionResult FiltraJurados()
        {
            PopulatePremiosDropDownList();
            return View();
        }

        public ActionResult FiltraEvidencias()
        {
            PopulatePremiosDropDownList();
            PopulateInstitucionPostulanteDropDownList();
            return View();
        }

        [HttpPost]
        public ViewResult Evidencias(string periodo, int institucionPostulanteID, int ejemploID)
        {
            var s = evidenciasRepository.Evidencias
                .Where(i => i.InstitucionPostulanteID == institucionPostulanteID).Where(i => i.EjemploID == ejemploID);
            return View(s);
        }

        #region criterios
        /// <summary>
        /// Each helper stores a SelectList in ViewBag under the same key as its value column,
        /// naming the value and text columns and an optional preselected value. The award and
        /// award-type lists are sorted by Descripcion.
        /// </summary>
        private void PopulatePremiosDropDownList(object selectedPremio = null)
        {
            var premios = premioRepository.Premio.OrderBy(d => d.Descripcion);
            ViewBag.PremioID = new SelectList(premios, "PremioID", "Descripcion", selectedPremio);
        }

        private void PopulateTipoPremiosDropDownList(object selectedPremio = null)
        {
            var premios = tipoPremioRepository.TipoPremio.OrderBy(d => d.Descripcion);
            ViewBag.TipoPremioID = new SelectList(premios, "TipoPremioID", "Descripcion", selectedPremio);
        }

        private void PopulateInstitucionPostulanteDropDownList(object selectedData = null)
        {
            var datos = institucionPostulanteRepository.InstitucionPostulantes.OrderBy(d => d.InstitucionNombre);
            ViewBag.InstitucionPostulanteID = new SelectList(datos, "InstitucionPostulanteID", "InstitucionNombre", selectedData);
        }

        /// <summary>
        /// Category options keep the repository's order.
        /// </summary>
        private void PopulateCategoriaReconocimientoDropDownList(object selectedData = null)
        {
            var datos = categoriaReconocimientoRepository.CategoriaReconocimiento.Select(d => d);
            ViewBag.CategoriaReconocimientoID = new SelectList(datos, "CategoriaReconocimientoID", "Descripcion", selectedData);
        }
        #endregion

        private void PuntuacionesTotalesSubCriterios(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("sp_CalcularPuntuacionSubCriterios");
            var premioIdParam = new NpgsqlParameter("@premioID", premioId);
            var institucionIdParam = new NpgsqlParameter("@institucionid", institucionId);
            resultadoPreliminar = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>
                ("EXEC sp_CalcularPuntuacionSubCriterios @premioID, @institucionid", premioIdParam, institucionIdParam).ToList();
        }

        /// <summary>
        /// Replaces Puntuacion with the rows for one award and applicant; every scoring loop above
        /// reads Puntuacion right after this returns.
        /// </summary>
        private void sp_CalculoPuntuacion(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalculoPuntuacion>("sp_CalculoPuntuacion");
            var premioIdParam = new NpgsqlParameter("@premioID", premioId);
            var institucionIdParam = new NpgsqlParameter("@institucionid", institucionId);
            Puntuacion = db.Database.SqlQuery<sp_CalculoPuntuacion>
                ("EXEC sp_CalcularPuntuacion @premioID, @institucionid", premioIdParam, institucionIdParam).ToList();
        }

        /// <summary>
        /// Replaces calculoTotalEvaluador with the per-evaluator rows for one award and applicant.
        /// </summary>
        private void CalcularPuntuacionTotalEvaluador(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionTotalEvaluador>("sp_CalcularPuntuacionTotalEvaluador");
            var premioIdParam = new NpgsqlParameter("@premioID", premioId);
            var institucionIdParam = new NpgsqlParameter("@institucionid", institucionId);
            // Gives this query up to 180 seconds. The value stays on the shared context, so later
            // queries through db from this controller also get it.
            db.Database.CommandTimeout = 180;
            calculoTotalEvaluador = db.Database.SqlQuery<sp_CalcularPuntuacionTotalEvaluador>
                ("EXEC sp_CalcularPuntuacionTotalEvaluador @premioID, @institucionid", premioIdParam, institucionIdParam).ToList();
        }

        /// <summary>
        /// Replaces resultado with the award-wide rows; this procedure takes only the award ID.
        /// </summary>
        private void PuntuacionesTotalesPremio(int premioId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionPremio>("sp_CalcularPuntuacionPremio");
            var premioIdParam = new NpgsqlParameter("@premioID", premioId);
            resultado = db.Database.SqlQuery<sp_CalcularPuntuacionPremio>
                ("EXEC sp_CalcularPuntuacionPremio @premioID", premioIdParam).ToList();
        }

    }
}
