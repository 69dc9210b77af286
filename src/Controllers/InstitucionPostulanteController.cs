/*
 * Serves the pages and actions around institutions that apply to an award: role-based listings, a
 * profile with guide progress, PDF report uploads, inline file viewing, and state changes that
 * notify an organism's users by mail. Index branches on the user's Role. Evaluators get the
 * institutions assigned to their team, with summed stored-procedure scores. Jury members and the
 * jury secretary get deliberating institutions whose total exceeds 250, and other roles get a
 * plain list by award. The state actions call postulantesRepository.CambiarEstado before any mail
 * is attempted, and the mail helpers record their last send outcome in TempData MensajeEmail. The
 * two score helpers return their rows through the fields result and Puntuacion, so a caller must
 * read the field right after the call that fills it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using Npgsql;
using NpgsqlTypes;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using ProyectoCalidad.WebUI.Models;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class InstitucionPostulanteController : Controller
    {
        /// <summary>
        /// No method here reassigns any repository field after the constructor sets it.
        /// </summary>
        private IInstitucionPostulanteRepository postulantesRepository;
        private IEjemplosRepository EjemploRepository;
        /// <summary>
        /// This field and EquipoEvaluadorRepopsitory have the same interface type but are filled
        /// from two separate constructor parameters. Index reads both. IndexPIMP,
        /// ListaEquiposEvaluadores and AsignarEquipoEvaluador read EquipoEvaluadorRepopsitory.
        /// RemoverDatosMemoriaFromEquipoAndEvaluador reads this one.
        /// </summary>
        private IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private IUsuariosRepository UsuarioRepository;
        private IEvaluadorPremioRepository EvaluadorPremioRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepopsitory;
        private IGuiaPostulantesRepository GuiaPostulanteRepository;
        private ICriteriosRepository CriterioRepository;
        private IInstitucionPostulante_EquipoEvaluadorRepository InstitucionPostulante_EquipoEvaluadorRepository;
        private IEquiposRepository EquipoRepository;
        private IJuradoRepository JuradoRepository;
        private readonly IPremioGuiaRepository PremioGuiaRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IInstitucionPublicaRepository InstitucionPublicaRepository;
        private readonly IMemoriaGuiaPostulanteRepository MemoriaRepository;
        private readonly IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private readonly ISecretariaRepository SecretariaRepository;
        private readonly IPostulanteRepository PostulanteRepository;
        /// <summary>
        /// Filled by sp_CalculoPuntuacion with the score rows of one award and institution, and
        /// read straight afterward by the jury and secretary branches of Index. Each call replaces
        /// the whole list, so values from an earlier institution never carry over.
        /// </summary>
        private List<sp_CalculoPuntuacion> Puntuacion = new List<sp_CalculoPuntuacion>();
        /// <summary>
        /// Filled by PuntuacionesTotales and summed by the evaluator branch of Index. Inside Index
        /// a local variable also named result hides this field, which is why that branch reads
        /// this.result explicitly.
        /// </summary>
        public List<sp_CalculoPuntuacion> result;
        /// <summary>
        /// One Entity Framework context per controller instance. It is used here only to run the
        /// scoring stored procedure as raw SQL in PuntuacionesTotales and sp_CalculoPuntuacion.
        /// </summary>
        private EFDbContext db = new EFDbContext();
        public int PageSize = 4;
        const int defaultPageSize = 10;



        /// <summary>
        /// Stores each injected repository. Two parameters of type IEquipoEvaluadorRepository
        /// arrive, equipoEvaluadorRepopsitory and equipoEvaluadorRepository, and each goes to its
        /// own field.
        /// </summary>
        public InstitucionPostulanteController(
            IInstitucionPostulanteRepository postulantesRepo, 
            IUsuariosRepository UsuarioRepo,
            IEjemplosRepository ejemploRepository,
            IJuradoRepository juradoRepository,
            IPostulanteRepository postulanteRepository,
            IEvaluadorPremioRepository evaluadorPremioRepository,
            IEquipoEvaluadorRepository equipoEvaluadorRepopsitory,
            IGuiaPostulantesRepository guiaPostulantesRepository,
            ICriteriosRepository criterioRepository,
            IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository,
            IEquiposRepository equipoRepository,
            IInstitucionPostulante_EquipoEvaluadorRepository 
            institucionPostulante_EquipoEvaluadorRepository,
            IPremioGuiaRepository premioGuiaRepository,
            IEquipoEvaluadorRepository equipoEvaluadorRepository,
            IPremioRepository premioRepository,
            ISecretariaRepository secretariaRepository,
            IMemoriaGuiaPostulanteRepository memoriaRepository,
            IInstitucionPublicaRepository institucionPublicaRepository,
            IJuradoInstitucionRepository juradoInstitucionRepository)
        {
            this.postulantesRepository = postulantesRepo;
            this.UsuarioRepository = UsuarioRepo;
            this.EvaluadorPremioRepository = evaluadorPremioRepository;
            this.EquipoEvaluadorRepopsitory = equipoEvaluadorRepopsitory;
            this.GuiaPostulanteRepository = guiaPostulantesRepository;
            this.GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
            this.CriterioRepository = criterioRepository;
            this.InstitucionPostulante_EquipoEvaluadorRepository = institucionPostulante_EquipoEvaluadorRepository;
            this.EquipoRepository = equipoRepository;
            this.JuradoRepository = juradoRepository;
            this.PremioGuiaRepository = premioGuiaRepository;
            this.PremioRepository = premioRepository;
            this.InstitucionPublicaRepository = institucionPublicaRepository;
            this.EjemploRepository = ejemploRepository;
            this.MemoriaRepository = memoriaRepository;
            this.PostulanteRepository = postulanteRepository;
            this.SecretariaRepository = secretariaRepository;
            this.EquipoEvaluadorRepository = equipoEvaluadorRepository;
            this.JuradoInstitucionRepository = juradoInstitucionRepository;

        }

        /// <summary>
        /// Main listing, chosen by the caller's role. Feedback from redirects arrives as mensaje,
        /// texto and tipo and reaches the view as a Mensajes object. Without a user, the result is
        /// the postulations of PremioID among the last three awards of siglas, or every postulation
        /// when PremioID is absent.
        /// </summary>
        public ActionResult Index(int? page, string siglas, string Busqueda, int? PremioID, string userID, string mensaje = "", string texto = "", string tipo ="", string id = null)
        {
            // A value passed as id is used when userID is absent, so either parameter name leads
            // into the role branches.
            userID = userID ?? id;
            var result = postulantesRepository.InstitucionPostulantes.ToList();
            Mensajes men = new Mensajes { mensaje = mensaje, tipo = tipo, texto = texto };
            List<Organismo> organismos = new List<Organismo>();
            
            // Builds ViewBag.organismo with one organism per postulation whose InstitucionID
            // matches an OrganismoID. Postulations without a match add nothing, and two
            // postulations of the same organism add it twice.
            foreach (var item in result)
            {
                Organismo org = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == item.InstitucionID);
                if (org != null)
                {
                    organismos.Add(org);
                }
                
            }
            ViewBag.mensaje = men;
            ViewBag.organismo = organismos;
            if (userID != null)
            {
                var user = UsuarioRepository.GetUsuariosById(userID);
                // The three evaluator roles share this branch. A user flagged Aspirante is sent
                // back to Home with ViewBag.permiso set to false.
                if (user.Role == "EVALUADOR-INTERNO" || user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    if (!user.Aspirante)
                    {
                        // Needs an evaluator row for this user in the requested award. With none,
                        // the default view is rendered without a model, with ViewBag.evaluador
                        // null.
                        var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == userID && x.PremioID == PremioID);
                        ViewBag.evaluador = evaluador;
                        if (evaluador == null)
                        {
                            return View();
                        }
                        var equipo = EquipoRepository.GetEquipoById(evaluador.EquipoID);
                        ViewBag.equipo = equipo;

                        // The Where only defines the filter. It runs when the loop below
                        // enumerates it, and that happens after the null check on equipo.
                        var queryEquipoEvaluador = EquipoEvaluadorRepopsitory.EquipoEvaluador.Where(x => x
                        .EquipoID == equipo.EquipoID && x.Estado); // Buscar que se le ha asinado este equipo
                        // ViewBag.ee receives every EquipoEvaluador row, not only this team's, and
                        // it is read through the other repository field.
                        ViewBag.ee = EquipoEvaluadorRepository.EquipoEvaluador.ToList();
                        ViewBag.organismo = organismos;
                        
                        // Reached when the team lookup returns null. The user goes Home with
                        // valor=sinequipo, and the ViewBag values set above are lost with the
                        // redirect.
                        if (equipo == null)
                        {
                            ViewBag.sinequipo = "sinequipo";
                            return RedirectToAction("Index", "Home", new { valor = "sinequipo" });
                        }
                        var q = new List<InstitucionPostulante>();
                        var PuntuacionTotal = new List<PuntuacionTotalPorInstitucion>();
                        // For each active assignment of the team, the loop loads the assigned
                        // postulation, runs the scoring procedure for its award and postulation,
                        // then sums the rows it left in this.result. PuntuacionesTotales must run
                        // before the sum because it replaces the field. Example: rows with
                        // PuntuacionTotal 40 and 65 give Total 105 for that IpID.
                        foreach (var item in queryEquipoEvaluador)
                        {
                            var institucionAsignada = postulantesRepository.InstitucionPostulantes.FirstOrDefault(x => x
                            .InstitucionPostulanteID == item.InstitucionPostulanteID);
                            // The model list keeps one entry per assignment, in assignment order.
                            // The entry is null when no postulation has the assignment's
                            // InstitucionPostulanteID.
                            q.Add(institucionAsignada);
                            PuntuacionesTotales(item.PremioID, item.InstitucionPostulanteID);
                            PuntuacionTotalPorInstitucion p = new PuntuacionTotalPorInstitucion()
                            {
                                Total = this.result.Sum(x => x.PuntuacionTotal),
                                IpID = item.InstitucionPostulanteID
                            };
                            PuntuacionTotal.Add(p);
                        }
                        ViewBag.puntuacionTotal = PuntuacionTotal;
                        return View(q);
                    }
                    else
                    {
                        ViewBag.permiso = false;
                        return RedirectToAction("Index", "Home");
                    }
                }
                else if (user.Role == "JURADO" || user.Role == "SECRETARIA-JURADO")
                {
                    // A user can sit on several juries. Ordering by PremioID descending makes
                    // FirstOrDefault return the row with the highest PremioID, so rows for awards
                    // 5 and 8 give the one for 8. The jury view is shown only when that award's
                    // type matches siglas.
                    var jurado = JuradoRepository.Jurado.OrderByDescending(x=>x.PremioID).FirstOrDefault(x => x.UsuarioId == user.Id);
                    // Fetched in every case but consulted only when the jury check below fails.
                    var secretaria = SecretariaRepository.GetSecretariaByUsuarioId(userID);
                    if (jurado != null && jurado.Premio.TipoPremio.Siglas == siglas)
                    {


                        // Candidates are postulations of this award type and this exact PremioID
                        // whose Estado contains the substring DELIBER, so any state text
                        // containing it qualifies.
                        var postulantes = postulantesRepository.InstitucionPostulantes
                            .Where(x => x.Premio.TipoPremio.Siglas == siglas && x.PremioID == PremioID && x.Estado.Contains("DELIBER")).ToList();
                        List<Domain.Entities.InstitucionPostulante> filtradas = new List<InstitucionPostulante>();
                        var lista = new List<puntuacionTotalPIMP>();
                        // For each candidate, the scoring procedure refreshes Puntuacion. The
                        // inner loop recomputes the same total on every pass. A candidate is kept
                        // when its summed PuntuacionTotal, converted to int, exceeds 250, and it
                        // is never considered when the procedure returns no rows. Example: rows
                        // 120, 90 and 45 sum to 255 and pass, while rows summing to exactly 250 do
                        // not.
                        foreach (var item in postulantes)
                        {
                            sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);
                            var asignados = JuradoInstitucionRepository.GetJuradoInstitucionByInstitucionId(item.InstitucionPostulanteID);
                            var puntuacionTotal = new puntuacionTotalPIMP();
                            foreach (var p in Puntuacion)
                            {
                                // When the scores are fractional, Convert.ToInt32 rounds to the
                                // nearest integer with halves going to even. So 250.5 becomes 250
                                // and fails the test, while 251.5 becomes 252 and passes.
                                puntuacionTotal.Total = Convert.ToInt32(Puntuacion.Sum(x => x.PuntuacionTotal));
                                puntuacionTotal.Id = item.InstitucionPostulanteID;
                                // item is added whenever no entry already in filtradas carries
                                // this procedure row's InstitucionPostulanteID. All returns true
                                // on an empty list, so the first passing row of the first kept
                                // candidate always adds it.
                                if (puntuacionTotal.Total > 250 && filtradas.All(x => x.InstitucionPostulanteID != p.InstitucionPostulanteID))
                                {
                                    filtradas.Add(item);
                                }
                            }
                        }
                        // Active jury-institution assignments for the same award type and
                        // PremioID. seleccionadas then keeps the filtered candidates that appear
                        // in at least one of them, compared by InstitucionPostulanteID.
                        var Asignadas = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.Premio.TipoPremio.Siglas == siglas && x.PremioID == PremioID && x.Estado).ToList();
                        var seleccionadas = filtradas.Where(item => Asignadas.Any(a => a.InstitucionPostulanteID.Equals(item.InstitucionPostulanteID))).ToList();
                        var model = new InstitucionPostulanteModel
                        {
                            Jurado = jurado,
                            Usuario = user,
                            InstitucionPostulantes = filtradas,
                            Selecionadas = seleccionadas,
                            JuradoInstituciones = Asignadas
                        };
                        men.mensaje = mensaje;
                        men.texto = texto;
                        men.tipo = tipo;
                        ViewBag.mensaje = men;

                        // The jury view receives both the scored candidates and the subset already
                        // assigned, so it can tell chosen institutions from the rest.
                        return View("IndexJurado", model);
                    }
                    else
                    {
                        // Secretary path. It has no PremioID filter, so deliberating postulations
                        // of every award of this type are scored. No assignment data is built and
                        // Selecionadas stays null. Jurado is whatever the lookup above returned,
                        // possibly null.
                        if (secretaria != null && secretaria.Premio.TipoPremio.Siglas == siglas)
                        {
                            var postulantes = postulantesRepository.InstitucionPostulantes
                            .Where(x => x.Premio.TipoPremio.Siglas == siglas && x.Estado.Contains("DELIBER")).ToList();
                            var filtradas = new List<InstitucionPostulante>();
                            var lista = new List<puntuacionTotalPIMP>();
                            foreach (var item in postulantes)
                            {
                                sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);
                                var puntuacionTotal = new puntuacionTotalPIMP();
                                foreach (var p in Puntuacion)
                                {
                                    puntuacionTotal.Total = Convert.ToInt32(Puntuacion.Sum(x => x.PuntuacionTotal));
                                    puntuacionTotal.Id = item.InstitucionPostulanteID;
                                    if (puntuacionTotal.Total > 250 && filtradas.All(x => x.InstitucionPostulanteID != p.InstitucionPostulanteID))
                                    {
                                        filtradas.Add(item);
                                    }
                                }


                            }
                            var model = new InstitucionPostulanteModel
                            {
                                Jurado = jurado,
                                Usuario = user,
                                InstitucionPostulantes = filtradas,
                                Selecionadas = null
                            };
                            men.mensaje = mensaje;
                            men.texto = texto;
                            men.tipo = tipo;
                            ViewBag.mensaje = men;
                            return View("IndexJurado", model);
                        }
                        else 
                        {
                            // A jury or secretary user with no record for this award type gets the
                            // Blank view with the messages.
                            ViewBag.mensaje = men;
                            return View("Blank");
                        }
                        
                    }
                }
                else 
                {
                    // Any other role: an empty siglas gives the Blank view, otherwise the view
                    // lists the postulations of PremioID.
                    if (String.IsNullOrEmpty(siglas))
                    {
                        return View("Blank");
                    }
                    var model = postulantesRepository.InstitucionPostulantes.Where(x => x.PremioID == PremioID).ToList();
                    return View(model);
                }
                
            }

            // Requests without a user: with PremioID, the repository's last-three-awards list for
            // siglas is narrowed to that award; otherwise every postulation loaded at the top is
            // shown.
            if (PremioID != null)
            {
                var results = postulantesRepository.InstitucionPostulantesUltimosTresPremios(siglas).Where(x=>x.PremioID == PremioID);
                return View(results);
            }
            return View(result);
        }

        /// <summary>
        /// PIMP variant of Index. Only the two external evaluator roles get a team view. Every
        /// other signed-in role sees all PIMP postulations in the Index view. Requests without
        /// userID get either the postulations of PremioID or all PIMP postulations together with
        /// their organisms.
        /// </summary>
        public ActionResult IndexPIMP(int? page, string Busqueda, int? PremioID, string userID)
        {
            if (userID != null)
            {

                ApplicationUser user = UsuarioRepository.GetUsuariosById(userID);
                if (user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    if (!user.Aspirante)
                    {
                        // Takes the user's first evaluator row across all awards, then the
                        // EquipoEvaluador it points to. A missing row at either step sends the
                        // user Home with valor=sinequipo.
                        var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == userID);
                        var equipoEvaluador = evaluador == null ? null : EquipoEvaluadorRepopsitory.GetEquipoEvaluadorById(evaluador.EquipoEvaluadorID);
                        if (equipoEvaluador == null)
                        {
                            ViewBag.sinequipo = "sinequipo";
                            return RedirectToAction("Index", "Home", new { valor = "sinequipo" });
                        }
                        // The view receives the postulations matching that single assignment's
                        // InstitucionPostulanteID. The query runs when the view iterates it.
                        var queryInstitucionPostulante = postulantesRepository.InstitucionPostulantes.Where(x => x
                        .InstitucionPostulanteID == equipoEvaluador.InstitucionPostulanteID);
                        return View(queryInstitucionPostulante);
                    }
                    else
                    {
                        ViewBag.permiso = false;
                        return RedirectToAction("Index", "Home");
                    }
                }
                else
                {
                    var result = postulantesRepository.InstitucionPostulantes.Where(x => x.Premio.TipoPremio.Siglas == "PIMP").ToList();
                    return View("Index", result);
                }
            }
            if (PremioID != null)
            {
                // Rendered with the IndexPIMP view itself, unlike the branches that name Index,
                // and without ViewBag.organismo.
                var Results = postulantesRepository.InstitucionPostulantes.Where(x => x.PremioID == PremioID);
                return View(Results);
            }
            var resul = postulantesRepository.InstitucionPostulantes.Where(x => x.Premio.TipoPremio.Siglas == "PIMP").ToList();
            List<Organismo> organismos = new List<Organismo>();
            foreach (var item in resul)
            {
                Organismo org = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == item.InstitucionID);
                if (org != null)
                {
                    organismos.Add(org);
                }
            }
            ViewBag.organismo = organismos;
            return View("Index", resul);
        }

        /// <summary>
        /// Lists the evaluator teams of a postulation, and the active teams for the assignment form
        /// in ViewBag.EquipoID. ViewBag.integrantes holds member counts in the same order as the
        /// team list, so the view pairs them by position. It stays unset when there are no teams.
        /// Example: teams A and B with 3 and 0 evaluator rows give [3, 0].
        /// </summary>
        public ActionResult ListaEquiposEvaluadores(int institucionPostulanteID)
        {

            var queryEquiposEvaluadores = EquipoEvaluadorRepopsitory.ListingEquipoEvaluadorByInstitucionesPostulantes(institucionPostulanteID);
            var InstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(institucionPostulanteID);
            ViewBag.institucionpostulante = InstitucionPostulante;
            if (queryEquiposEvaluadores.Count() != 0)
            {
                List<int> integrantes = new List<int>();
                foreach (var item in queryEquiposEvaluadores)
                {
                    // Counts the evaluator rows whose EquipoEvaluadorID equals this team
                    // assignment, with one query per team.
                    var query = EvaluadorPremioRepository.EvaluadoresPorPremio.Count(x => x
                    .EquipoEvaluadorID == item.EquipoEvaluadorID);
                    integrantes.Add(query);
                }
                ViewBag.integrantes = integrantes;
            }


            PoblarEquiposDropDownList();
            return View(queryEquiposEvaluadores);
        }

        /// <summary>
        /// Creates a new active evaluator-team assignment from the posted InstitucionPostulanteID
        /// and EquipoID. The description copies the team's Nombre and the award comes from the
        /// postulation, so both lookups must return a row. The assignment is saved with the current
        /// user's id, and the browser returns to the team list.
        /// </summary>
        public ActionResult AsignarEquipoEvaluador(FormCollection model)
        {
            // Convert.ToInt32 turns a missing form value (null) into 0, but throws FormatException
            // on non-numeric text.
            var institucionPostulanteID = Convert.ToInt32(Request.Form["InstitucionPostulanteID"]);
            var EquipoID = Convert.ToInt32(Request.Form["EquipoID"]);

            var EquipoSeleccionado = EquipoRepository.GetEquipoById(EquipoID);
            var InstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(institucionPostulanteID);

            var cuantosKeys = model.AllKeys.Length;

            var itemnuevo = new EquipoEvaluador
            {
                EquipoID = EquipoID,
                InstitucionPostulanteID = institucionPostulanteID,
                Descripcion = EquipoSeleccionado.Nombre,
                Estado = true,
                FechaHoraCreacion = DateTime.Now,
                PremioID = InstitucionPostulante.PremioID,
                AprovacionUsuarioVisita = "",
            };

            EquipoEvaluadorRepopsitory.GuardarEquipoEvaluador(itemnuevo, User.Identity.GetUserId());

            return RedirectToAction("ListaEquiposEvaluadores", new { institucionPostulanteID = institucionPostulanteID });

        }

        /// <summary>
        /// Child-only partial for the navigation menu: the three PNC awards with the highest
        /// PremioID, newest first. For example, ids 4, 7, 9 and 12 give 12, 9, 7. The PPC and PIMP
        /// versions below differ only in siglas and partial name.
        /// </summary>
        [ChildActionOnly]
        public ActionResult VersionesMenuPnc()
        {
            var Premios = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == "PNC").OrderByDescending(x => x.PremioID).Take(3);
            return PartialView("_versionespnc", Premios);
        }

        [ChildActionOnly]
        public ActionResult VersionesMenuPpc()
        {
            var Premios = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == "PPC").OrderByDescending(x => x.PremioID).Take(3);
            return PartialView("_versionesppc", Premios);
        }

        [ChildActionOnly]
        public ActionResult VersionesMenuPimp()
        {
            var Premios = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == "PIMP").OrderByDescending(x => x.PremioID).Take(3);
            return PartialView("_versionespimp", Premios);
        }

        /// <summary>
        /// Profile page of one postulation. id wins over InstitucionPostulanteID when present, and
        /// 0 means none, which redirects to Account/Inactivo. The action gathers applicant users,
        /// organism users, guide answers, criteria, per-criterion progress and the latest memory
        /// for the view.
        /// </summary>
        public ActionResult Perfil(int InstitucionPostulanteID = 0, int? retorno = null, string mensaje = null, string texto = null, string tipo = null, int? premioID = null, int? id = null)
        {
            InstitucionPostulanteID = id ?? InstitucionPostulanteID;
            Mensajes men = new Mensajes();
            // Redirect messages are copied only when tipo is set. Otherwise the view gets an empty
            // Mensajes.
            if (!String.IsNullOrEmpty(tipo))
            {
                men.mensaje = mensaje;
                men.texto = texto;
                men.tipo = tipo;
            }
            ViewBag.mensaje = men;
            if (InstitucionPostulanteID != 0)
            {
                // A null premioID matches any award. Otherwise both the id and the award must
                // match, and a miss shows NoExiste.
                var queryInstitucionPostulante = postulantesRepository.InstitucionPostulantes.FirstOrDefault(x => x
                .InstitucionPostulanteID == InstitucionPostulanteID && (premioID == null || x.PremioID == premioID));
                if (queryInstitucionPostulante == null)
                {
                    return View("NoExiste");
                }
                // Applicant entries come from the postulante records of premioID and the organism,
                // each showing the linked user's image and full name. ViewBag.usuariosPostulantes
                // stays unset when there are none.
                var postulantes = PostulanteRepository.PostulantesByPremioIdAndInstitucionId(premioID, queryInstitucionPostulante.InstitucionID).ToList();
                if (postulantes.Any())
                {
                    var queryUsuariosPostulantes = new List<InsPostPerfil_Evaluadores>();
                    foreach (var data in postulantes)
                    {
                        InsPostPerfil_Evaluadores item = new InsPostPerfil_Evaluadores();
                        item.PremioID = data.PremioID;
                        item.Imagen = data.Usuario.Imagen;
                        item.FullName = data.Usuario.Nombre + " " + data.Usuario.Apellido;
                        queryUsuariosPostulantes.Add(item);
                    }

                    ViewBag.usuariosPostulantes = queryUsuariosPostulantes;
                }



                var query = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == queryInstitucionPostulante.InstitucionID).ToList();



                var queryGuiasPostulantes = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == queryInstitucionPostulante.InstitucionPostulanteID).ToList();
                var instPublica = InstitucionPublicaRepository.GetInstitucionById(queryInstitucionPostulante.InstitucionID);
                // Criteria come from the guide of the postulation's PremioGuia. ProgressBar pairs
                // them with the postulation's guide answers to produce the progress entries
                // iterated below.
                var premioGuia = PremioGuiaRepository.GetPremioGuiaById(queryInstitucionPostulante.PremioGuiaID);
                var criterios = CriterioRepository.Criterios.Where(x => x.GuiaID == premioGuia.GuiaID).ToList();
                var progress = postulantesRepository.ProgressBar(criterios, queryGuiasPostulantes);

                //Traigo el mas reciente
                var memoria = MemoriaRepository.Memorias.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderByDescending(x => x.UltimaActualizacion).FirstOrDefault();
                var promedio = 0;

                // Each percentage is rounded up before conversion, so 42.1 becomes 43. A value
                // outside the int range makes Convert.ToInt32 throw. The catch then renders the
                // profile with an error in TempData and without ViewBag.memoria.
                foreach (var item in progress)
                {
                    try
                    {

                        promedio += Convert.ToInt32(Math.Ceiling(item.porcentaje));
                    }
                    catch (Exception)
                    {
                        TempData["tipo"] = "error";
                        TempData["mensaje"] = "Error al calcular porcentaje";
                        TempData["texto"] = "Por favor verífique el cálculo del porcentaje en el servidor";
                        ViewBag.criterios = criterios;
                        ViewBag.progress = progress;
                        ViewBag.guia = queryGuiasPostulantes;
                        ViewBag.users = query;
                        ViewBag.organismo = instPublica;
                        return View(queryInstitucionPostulante);
                    }
                }
                ViewBag.memoria = memoria;
                ViewBag.criterios = criterios;
                ViewBag.progress = progress;
                ViewBag.guia = queryGuiasPostulantes;
                ViewBag.users = query;
                ViewBag.organismo = instPublica;

                // These mensaje codes come from redirects by the rejection actions: emailNoEnviado
                // after a failed notification, emailEvniado after a sent one.
                if (mensaje == "emailNoEnviado")
                {
                    TempData["mensaje"] = "emailNoEnviado";
                    TempData["texto"] = "Hubo un error al enviar el email: " + texto;
                    return View(queryInstitucionPostulante);
                }

                if (mensaje == "emailEvniado")
                {
                    TempData["mensaje"] = "emailEvniado";
                    TempData["texto"] = "Correo enviado correctamente!";
                    return View(queryInstitucionPostulante);
                }


                // retorno codes come from the file-view actions: 1 when the postulation lookup
                // failed, 2 when the stored file is missing. Any other value falls through to the
                // plain profile.
                if (retorno != null)
                {
                    switch (retorno)
                    {
                        case 1:
                            TempData["mensaje"] = "NoExiste";
                            TempData["texto"] = "La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe ";
                            return View(queryInstitucionPostulante);
                        case 2:
                            TempData["mensaje"] = "NoExiste";
                            TempData["texto"] = "El Documento con el nombre: " + queryInstitucionPostulante.RutaCartaCompromiso + " no existe ";
                            return View(queryInstitucionPostulante);

                    }

                }

                return View(queryInstitucionPostulante);
            }
            // An id of 0, whether given or left as default, ends here.
            return RedirectToAction("Inactivo", "Account");

        }


        /// <summary>
        /// Stores an uploaded PDF as the jury report of a postulation and records its file name in
        /// ComentarioJurado, which DescargarInformeRetorno reads back. Each outcome redirects to
        /// Index with the current user and award, so Index reaches the role branch, along with
        /// mensaje, tipo and texto for the message box.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarInformeRetorno(int InstitucionPostulanteID, HttpPostedFileBase InformeRetorno)
        {
            var result = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            string rutaArchivo = string.Empty;
            // A fresh GUID prefix keeps repeated uploads for the same postulation from overwriting
            // each other. The postulation id is appended after it.
            var nombre = Guid.NewGuid().ToString();
            if (InformeRetorno != null)
            {
                try
                {
                    int tamaño = InformeRetorno.ContentLength;
                    // Accepted sizes run from 1 to 4,999,999 bytes. An empty upload and one of
                    // exactly 5,000,000 bytes both take the size-error branch.
                    if (tamaño < 5000000 && tamaño > 0)
                    {

                        string extension = System.IO.Path.GetExtension(InformeRetorno.FileName);
                        // The extension check is case-insensitive through ToUpper, so report.Pdf
                        // passes. A name with no extension yields an empty string and is rejected.
                        if (extension.ToUpper() == ".PDF")
                        {
                            var path = Server.MapPath("~/Informes");
                            Directory.CreateDirectory(path);
                            // Path.Combine with one argument returns it unchanged. The path is the
                            // folder, a slash, and for example <guid>-17.pdf for postulation 17.
                            rutaArchivo = Path.Combine(path + "/" + nombre + "-" + result.InstitucionPostulanteID.ToString() + ".pdf");
                            InformeRetorno.SaveAs(rutaArchivo);
                            // The entity is saved only when the file is found on disk after
                            // SaveAs. The stored value is the bare file name, not the full path.
                            if (System.IO.File.Exists(rutaArchivo))
                            {
                                result.ComentarioJurado = nombre + "-" + result.InstitucionPostulanteID.ToString() + ".pdf";
                                try
                                {
                                    postulantesRepository.GuardarInstitucionPostulante(result);
                                }
                                catch (Exception ex)
                                {

                                    // A save failure reaches Index with only mensaje set, carrying
                                    // the exception text.
                                    return RedirectToAction("Index", "InstitucionPostulante", new { userID = user.Id, premioID = result.PremioID, mensaje = "Detalle: " + ex.Message });
                                }
                            }
                            else
                            {
                                return RedirectToAction("Index", "InstitucionPostulante", new
                                {
                                    userID = user.Id,
                                    premioID = result.PremioID,
                                    mensaje = "Remisión fallida",
                                    tipo = "error",
                                    texto = "La memoria no pudo ser guardada, por favor intentelo de nuevo o ponganse en contacto con la administración del premio",
                                });
                            }

                        }
                        else
                        {
                            return RedirectToAction("Index", "InstitucionPostulante", new
                            {
                                userID = user.Id,
                                premioID = result.PremioID,
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El tipo de documento permitido es .pdf",
                            });
                        }
                    }
                    else
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new
                        {
                            userID = user.Id,
                            premioID = result.PremioID,
                            mensaje = "Archivo Inválido",
                            tipo = "error",
                            texto = "El archivo debe ser de 5 MB o menos",
                        });
                    }

                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                }
            }
            else
            {
                return RedirectToAction("Index", "InstitucionPostulante", new
                {
                    userID = user.Id,
                    premioID = result.PremioID,
                    mensaje = "Carga Inválida",
                    tipo = "error",
                    texto = "Debe cargar un documento",
                });
            }
            return RedirectToAction("Index", "InstitucionPostulante", new
            {
                userID = user.Id,
                premioID = result.PremioID,
                mensaje = "Informe cargado!",
                tipo = "success",
                texto = "El informe fue guardado correctamente",
            });
        }
        /// <summary>
        /// Same upload flow as GuardarInformeRetorno, but the name goes to ComentarioCoordinador,
        /// which VerinformeRetornoFinal reads. The redirects carry InstitucionPostulanteID instead
        /// of userID and award.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarInformeRetornoFinal(int InstitucionPostulanteID, HttpPostedFileBase InformeRetorno)
        {
            var result = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            string rutaArchivo = string.Empty;
            var nombre = Guid.NewGuid().ToString();
            if (InformeRetorno != null)
            {
                try
                {
                    int tamaño = InformeRetorno.ContentLength;
                    if (tamaño < 5000000 && tamaño > 0)
                    {

                        string extension = System.IO.Path.GetExtension(InformeRetorno.FileName);
                        if (extension.ToUpper() == ".PDF")
                        {
                            var path = Server.MapPath("~/Informes");
                            Directory.CreateDirectory(path);
                            rutaArchivo = Path.Combine(path + "/" + nombre + "-" + result.InstitucionPostulanteID.ToString() + ".pdf");
                            InformeRetorno.SaveAs(rutaArchivo);
                            if (System.IO.File.Exists(rutaArchivo))
                            {
                                result.ComentarioCoordinador = nombre + "-" + result.InstitucionPostulanteID.ToString() + ".pdf";
                                try
                                {
                                    postulantesRepository.GuardarInstitucionPostulante(result);
                                }
                                catch (Exception ex)
                                {

                                    return RedirectToAction("Index", "InstitucionPostulante", new { InstitucionPostulanteID = InstitucionPostulanteID, mensaje = "Detalle: " + ex.Message });
                                }
                            }
                            else
                            {
                                return RedirectToAction("Index", "InstitucionPostulante", new
                                {
                                    InstitucionPostulanteID = InstitucionPostulanteID,
                                    mensaje = "Remisión fallida",
                                    tipo = "error",
                                    texto = "La memoria no pudo ser guardada, por favor intentelo de nuevo o ponganse en contacto con la administración del premio",
                                });
                            }

                        }
                        else
                        {
                            return RedirectToAction("Index", "InstitucionPostulante", new
                            {
                                InstitucionPostulanteID = InstitucionPostulanteID,
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El tipo de documento permitido es .pdf",
                            });
                        }
                    }
                    else
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new
                        {
                            InstitucionPostulanteID = InstitucionPostulanteID,
                            mensaje = "Archivo Inválido",
                            tipo = "error",
                            texto = "El archivo debe ser de 5 MB o menos",
                        });
                    }

                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                }
            }
            else
            {
                return RedirectToAction("Index", "InstitucionPostulante", new
                {
                    InstitucionPostulanteID = InstitucionPostulanteID,
                    mensaje = "Carga Inválida",
                    tipo = "error",
                    texto = "Debe cargar un documento",
                });
            }
            return RedirectToAction("Index", "InstitucionPostulante", new
            {
                InstitucionPostulanteID = InstitucionPostulanteID,
                mensaje = "Informe cargado!",
                tipo = "success",
                texto = "El informe fue guardado correctamente",
            });
        }
        /// <summary>
        /// Same validation as the report uploads. The PDF goes to ~/Reporte/Historico named only by
        /// a GUID, and that name is stored in Imagen, which VerHistorico resolves in the same
        /// folder.
        /// </summary>
        [HttpPost]
        public ActionResult CargarHistorico(int InstitucionPostulanteID, HttpPostedFileBase historico)
        {
            var result = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            string rutaArchivo = string.Empty;
            var nombre = Guid.NewGuid().ToString();
            if (historico != null)
            {
                try
                {
                    int tamaño = historico.ContentLength;
                    if (tamaño < 5000000 && tamaño > 0)
                    {

                        string extension = System.IO.Path.GetExtension(historico.FileName);
                        if (extension.ToUpper() == ".PDF")
                        {
                            var path = Server.MapPath("~/Reporte/Historico/");
                            Directory.CreateDirectory(path);
                            rutaArchivo = Path.Combine(path + nombre + ".pdf");
                            historico.SaveAs(rutaArchivo);
                            if (System.IO.File.Exists(rutaArchivo))
                            {
                                result.Imagen = nombre + ".pdf";
                                try
                                {
                                    postulantesRepository.GuardarInstitucionPostulante(result);
                                }
                                catch (Exception ex)
                                {

                                    return RedirectToAction("Index", "InstitucionPostulante", new { InstitucionPostulanteID = InstitucionPostulanteID, mensaje = "Detalle: " + ex.Message });
                                }
                            }
                            else
                            {
                                return RedirectToAction("Index", "InstitucionPostulante", new
                                {
                                    InstitucionPostulanteID = InstitucionPostulanteID,
                                    mensaje = "Remisión fallida",
                                    tipo = "error",
                                    texto = "La memoria no pudo ser guardada, por favor intentelo de nuevo o ponganse en contacto con la administración del premio",
                                });
                            }

                        }
                        else
                        {
                            return RedirectToAction("Index", "InstitucionPostulante", new
                            {
                                InstitucionPostulanteID = InstitucionPostulanteID,
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El tipo de documento permitido es .pdf",
                            });
                        }
                    }
                    else
                    {
                        return RedirectToAction("Index", "InstitucionPostulante", new
                        {
                            InstitucionPostulanteID = InstitucionPostulanteID,
                            mensaje = "Archivo Inválido",
                            tipo = "error",
                            texto = "El archivo debe ser de 5 MB o menos",
                        });
                    }

                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                }
            }
            else
            {
                return RedirectToAction("Index", "InstitucionPostulante", new
                {
                    InstitucionPostulanteID = InstitucionPostulanteID,
                    mensaje = "Carga Inválida",
                    tipo = "error",
                    texto = "Debe cargar un documento",
                });
            }
            return RedirectToAction("Index", "InstitucionPostulante", new
            {
                InstitucionPostulanteID = InstitucionPostulanteID,
                mensaje = "Informe cargado!",
                tipo = "success",
                texto = "El informe fue guardado correctamente",
            });
        }

        /// <summary>
        /// Streams the historic file inline: .jpg and .png go out as image/jpeg, anything else as
        /// application/pdf. When Imagen is empty the mapped path is the folder itself. File.Exists
        /// returns false for a directory, so NoExiste is shown with ViewBag.error set.
        /// </summary>
        public ActionResult VerHistorico(int InstitucionPostulanteID)
        {
            var queryInstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (queryInstitucionPostulante == null)
            {
                return View("NoExiste");
            }
            var archivo = Server.MapPath("~/Reporte/Historico/" + queryInstitucionPostulante.Imagen);
            if (System.IO.File.Exists(archivo))
            {
                string extension = Path.GetExtension(archivo);
                string fileName = Path.GetFileName(archivo);
                extension = extension.ToLower();
                if (extension.ToLower() == ".jpg" || extension.ToLower() == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                    return File(archivo, "image/jpeg");

                }
                Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                return File(archivo, "application/pdf");
            }
            else
            {
                ViewBag.error = true;
                return View("NoExiste");
            }
        }

        /// <summary>
        /// Picks the memory with the latest UltimaActualizacion. One whose Estado is eliminado is
        /// treated as missing even when its file is still in ~/Memorias.
        /// </summary>
        public ActionResult VerMemoria(int institucionPostulanteID)
        {
            var memoria = MemoriaRepository.Memorias.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderByDescending(x=>x.UltimaActualizacion).FirstOrDefault();
            if (memoria == null)
            {
                return View("NoExiste");
            }
            var archivo = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);
            if (memoria.Estado != "eliminado" && System.IO.File.Exists(archivo))
            {
                string extension = Path.GetExtension(archivo);
                string fileName = Path.GetFileName(archivo);
                extension = extension.ToLower();
                if (extension.ToLower() == ".jpg" || extension.ToLower() == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                    return File(archivo, "image/jpeg");

                }
                Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                return File(archivo, "application/pdf");
            }
            else
            {
                ViewBag.error = true;
                return View("NoExiste");
            }
        }

        /// <summary>
        /// Failures go back to Perfil with retorno 1 for an unknown postulation and 2 for a missing
        /// file. Perfil turns both codes into NoExiste messages.
        /// </summary>
        public ActionResult VerCompromisoPostulacion(int InstitucionPostulanteID, int? premioID)
        {
            var queryInstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (queryInstitucionPostulante == null)
            {
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, retorno = 1 });
            }
            // The letter lives under Uploads/Documentos/Compromiso-Postulacion, with the file name
            // taken from RutaCartaCompromiso.
            var archivo = Server.MapPath("~/Uploads/Documentos") + "/Compromiso-Postulacion/" + queryInstitucionPostulante.RutaCartaCompromiso;
            if (!System.IO.File.Exists(archivo))
            {
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, retorno = 2 });
            }
            Response.AddHeader("Content-Disposition", "inline; filename=CompromisoPostulación");
            return File(archivo, "application/pdf");
        }

        /// <summary>
        /// Serves the coordinator report saved by GuardarInformeRetornoFinal. A missing file
        /// redirects to Index with the current user id, so Index takes the role branch and shows
        /// the error text.
        /// </summary>
        public ActionResult VerinformeRetornoFinal(int InstitucionPostulanteID, int? premioID)
        {
            var queryInstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (queryInstitucionPostulante == null)
            {
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, retorno = 1 });
            }
            var archivo = Server.MapPath("~/Informes/") + queryInstitucionPostulante.ComentarioCoordinador;
            if (!System.IO.File.Exists(archivo))
            {
                var men = new Mensajes
                {
                    mensaje = "Archivo no existe",
                    texto = "El archivo que intenta ver ha sido eliminado o removido, confirme con el evaluador de la memoria, o la coordinación del premio.",
                    tipo = "error"
                };
                return RedirectToAction("Index", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, userID = User.Identity.GetUserId(), mensaje = men.mensaje, texto = men.texto, tipo = men.tipo });
            }
            Response.AddHeader("Content-Disposition", "inline; filename=InformeRetornoFinal");
            return File(archivo, "application/pdf");
        }

        /// <summary>
        /// Returns the jury report stored by GuardarInformeRetorno with content type
        /// application/force-download and no Content-Disposition header.
        /// </summary>
        public ActionResult DescargarInformeRetorno(int InstitucionPostulanteID, int? premioID)
        {
            var queryInstitucionPostulante = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (queryInstitucionPostulante == null)
            {
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, retorno = 1 });
            }
            var archivo = Server.MapPath("~/Informes/") + queryInstitucionPostulante.ComentarioJurado;
            if (!System.IO.File.Exists(archivo))
            {
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, retorno = 2 });
            }
            return File(archivo, "application/force-download");
        }

        /// <summary>
        /// Edit form for an existing postulation. The award list is preselected with its PremioID,
        /// and both date fields show the current server time as text.
        /// </summary>
        public ViewResult EditarInstitucionPostulante(int postulanteID)
        {
            InstitucionPostulante institucionpostulante = postulantesRepository.InstitucionPostulantes.FirstOrDefault(p => p.InstitucionPostulanteID == postulanteID);

            var FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaCreada = FechaCreada;

            var FechaModificada = DateTime.Now.ToString();
            ViewBag.FechaModificada = FechaModificada;
            PoblarPremioDropDownList(institucionpostulante.PremioID);
            return View(institucionpostulante);
        }

        /// <summary>
        /// The award list is rebuilt for both outcomes: before saving, and before redisplaying the
        /// invalid form, which needs ViewBag.PremioID to render. On success, the redirect to Index
        /// carries no parameters, so Index lists every postulation.
        /// </summary>
        [HttpPost]
        public ActionResult EditarPostulante(InstitucionPostulante postulante)
        {
            if (ModelState.IsValid)
            {
                PoblarPremioDropDownList(postulante.PremioID);
                postulantesRepository.GuardarInstitucionPostulante(postulante);
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", postulante.InstitucionPostulanteID);
                return RedirectToAction("Index");
            }
            else
            {
                PoblarPremioDropDownList(postulante.PremioID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(postulante);
            }
        }
        /// <summary>
        /// Reuses the edit view with a new empty postulation. Unlike the edit action, it also fills
        /// ViewBag.GuiaID for the guide selector.
        /// </summary>
        public ViewResult CrearPostulante()
        {
            PoblarGuiasDropDownList();
            PoblarPremioDropDownList();
            var FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaCreada = FechaCreada;

            var FechaModificada = DateTime.Now.ToString();
            ViewBag.FechaModificada = FechaModificada;
            return View("EditarInstitucionPostulante", new InstitucionPostulante());
        }

        /// <summary>
        /// Each guide row with a non-empty Comentario holds a JSON array of evaluator comments. The
        /// model is a list of these arrays in the order the rows were read. Text that is not such
        /// an array makes JsonConvert throw, and nothing here catches it. All examples and all
        /// evaluator rows go to the view for lookup.
        /// </summary>
        public ActionResult InformeRetorno(int InstitucionPostulanteID)
        {
            var GuiasRetorno = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && !string.IsNullOrEmpty(x.Comentario)).ToList();
            var Comentarios = new List<List<ComentariosEvaluadoresViewModel>>();
            foreach (var item in GuiasRetorno)
            {
                Comentarios.Add(JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(item.Comentario));
            }
            var ejemplos = EjemploRepository.Ejemplo.ToList();
            var evaluadores = EvaluadorPremioRepository.EvaluadoresPorPremio.ToList();
            ViewBag.ejemplos = ejemplos;
            ViewBag.evaluadores = evaluadores;
            var institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            ViewBag.institucion = institucion;
            return View(Comentarios);
        }

        /// <summary>
        /// Form post that sets any given state text through the repository. Success writes TempData
        /// mensaje and texto and returns to Perfil. An id of 0 or an unknown id goes Home, with its
        /// code stored under TempData message instead.
        /// </summary>
        [ValidateAntiForgeryToken]
        [Authorize]
        [HttpPost]
        public ActionResult CambiarEstado(int InstitucionPostulanteID, string estado, int? premioID)
        {
            var currentUserId = User.Identity.GetUserId();
            if (InstitucionPostulanteID != 0)
            {
                InstitucionPostulante institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);

                if (institucion != null)
                {
                    postulantesRepository.CambiarEstado(InstitucionPostulanteID, estado, currentUserId);
                    TempData["mensaje"] = "cambioEstado";
                    TempData["texto"] = string.Format("La institución {0} ha sido actualizada correctamente", institucion.InstitucionNombre);
                    return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID });
                }
                else
                {
                    TempData["message"] = "institucionNoExiste";

                    TempData["texto"] = string.Format("La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe");
                    return RedirectToAction("Index", "Home");
                }
            }
            else
            {
                TempData["message"] = "idCero";
                TempData["texto"] = string.Format("El Estado {0} no ha podido ser actualizada", InstitucionPostulanteID);
                return RedirectToAction("Index", "Home");
            }
        }

        /// <summary>
        /// Sets the state to ACEPTADA, then mails the organism. The state change comes first, so a
        /// mail failure afterwards returns to Perfil with an error while the postulation stays
        /// ACEPTADA.
        /// </summary>
        public ActionResult AprobarPostulante(int InstitucionPostulanteID, int? premioID)
        {
            var currentUserId = User.Identity.GetUserId();

            InstitucionPostulante institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (institucion == null)
            {
                TempData["message"] = "institucionNoExiste";

                TempData["texto"] = string.Format("La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe");
                return RedirectToAction("Index", "Home");
            }

            try
            {
                postulantesRepository.CambiarEstado(InstitucionPostulanteID, "ACEPTADA", currentUserId);
            }
            catch (Exception ex)
            {
                TempData["message"] = "error";

                TempData["texto"] = "Hubo un error: " + ex.Message;
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID });
            }
            // The organism is found by matching the postulation's InstitucionID to OrganismoID,
            // and its Sector decides which mail helper runs.
            var p = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == institucion.InstitucionID);
            //mandar e_mail
            try
            {
                var post = InstitucionPublicaRepository.GetInstitucionById(InstitucionPostulanteID);
                if (p != null)
                {
                    // Organisms with Sector Interno get the PIMP acceptance template. Every other
                    // sector, including an empty one, gets the inline compromise message.
                    if (p.Sector == "Interno")
                    {
                        CumplePostulacionPIMPEmail(p);
                    }
                    else
                    {
                        CumpleCompromisoPostulacionEmail(p);
                    }

                }


            }
            catch (Exception ex)
            {
                TempData["message"] = "error";

                TempData["texto"] = "Hubo un error: " + ex.Message;
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID });
            }
            TempData["mensaje"] = "emailEvniado";
            TempData["texto"] = "Se ha enviado a la institución " + institucion.InstitucionNombre + " un correo con la notificación";
            return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID });
        }


        /// <summary>
        /// Moves the postulation to POSTULANDO and mails the organism's users a confirmation naming
        /// the award. The award is looked up before the state change, so an unknown PremioID stops
        /// the action with nothing changed. The redirects set both TempData and the mensaje, texto
        /// and tipo values that Perfil copies into its Mensajes.
        /// </summary>
        public ActionResult AceptarMemoria(int InstitucionPostulanteID, int? premioID)
        {
            var currentUserId = User.Identity.GetUserId();

            InstitucionPostulante institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (institucion == null)
            {
                TempData["message"] = "institucionNoExiste";

                TempData["texto"] = string.Format("La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe");
                return RedirectToAction("Index", "Home");
            }

            var premio = PremioRepository.GetPremioGetById(institucion.PremioID);
            if (premio == null)
            {
                return RedirectToAction("Perfil", "InstitucionPostulante", new { InstitucionPostulanteID = institucion.InstitucionPostulanteID, mensaje = "Premio no encontrado", texto = "El premio con el ID: " + institucion.PremioID.ToString() + " no existe", tipo = "error" });
            }
            try
            {
                postulantesRepository.CambiarEstado(InstitucionPostulanteID, "POSTULANDO", currentUserId);
            }
            catch (Exception ex)
            {
                TempData["message"] = "error";

                TempData["texto"] = "Hubo un error: " + ex.Message;
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID });
            }

            try
            {
                var post = InstitucionPublicaRepository.GetInstitucionById(institucion.InstitucionID);
                if (post != null)
                {
                    AceptarMemoriaEmail(post, premio);
                }

            }
            catch (Exception ex)
            {
                TempData["message"] = "error";
                TempData["texto"] = "Hubo un error: " + ex.Message;
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "Error inesperado", texto = "Descripción " + ex.Message, tipo = "error" });
            }
            TempData["mensaje"] = "emailEvniado";
            TempData["texto"] = "Se ha enviado a la institución " + institucion.InstitucionNombre + " un correo con la notificación";
            return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "Mensaje Enviado", texto = "El mensaje ha sido enviado correctamente", tipo = "success" });
        }

        /// <summary>
        /// The posted form must contain InstitucionPostulanteID and motivo, and int.Parse throws on
        /// a missing or non-numeric id. The state becomes RECHAZADA before mailing. motivo reaches
        /// the mail helper through the entity's Comentario.
        /// </summary>
        [ValidateAntiForgeryToken]
        [Authorize]
        [HttpPost]
        public ActionResult RechazarPostulante(FormCollection form, int? premioID)
        {
            if (form.HasKeys())
            {
                var currentUserId = User.Identity.GetUserId();
                var InstitucionPostulanteID = int.Parse(form["InstitucionPostulanteID"]);
                var motivo = form["motivo"];
                InstitucionPostulante institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
                if (institucion == null)
                {
                    TempData["message"] = "institucionNoExiste";

                    TempData["texto"] = string.Format("La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe");
                    return RedirectToAction("Index", "Home");
                }

                institucion.Comentario = motivo;

                try
                {
                    postulantesRepository.CambiarEstado(InstitucionPostulanteID, "RECHAZADA", currentUserId);
                }
                catch (Exception ex)
                {
                    TempData["message"] = "error";

                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "Error inesperado", texto = "Descripción: " + ex.Message, tipo = "error" });
                }
                //Enviar E-mail
                var org = InstitucionPublicaRepository.GetInstitucionById(institucion.InstitucionID);

                try
                {

                    // Same sector split as AprobarPostulante. Interno organisms get the PIMP
                    // rejection template with motivo in place of [Motivo]; others get inline text
                    // listing the reasons.
                    if (org.Sector == "Interno")
                    {
                        NoCumplePostulacionPIMPEmail(org, institucion.Comentario);
                    }
                    else
                    {
                        NoCumpleCompromisoPostulacionEmail(org, institucion.Comentario);
                    }
                }
                catch (Exception ex)
                {
                    TempData["message"] = "emailNoEnviado";
                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    // mensaje=emailNoEnviado makes Perfil put the failure text into TempData for
                    // the profile view.
                    return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "emailNoEnviado", texto = ex.Message });
                }
                TempData["mensaje"] = "emailEvniado";
                TempData["texto"] = string.Format("Se ha enviado a la institución {0} un correo con la notificación", institucion.InstitucionNombre);
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "emailEvniado" });
            }
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// ValidateInput(false) lets the posted motivo carry HTML past request validation. The
        /// state becomes MEMORIA-RECHAZADA first, and then the organism's users are mailed.
        /// </summary>
        [ValidateAntiForgeryToken]
        [Authorize]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult RechazarMemoria(FormCollection form, int? premioID)
        {
            if (form.HasKeys())
            {
                var currentUserId = User.Identity.GetUserId();
                var InstitucionPostulanteID = int.Parse(form["InstitucionPostulanteID"]);
                var motivo = form["motivo"];
                InstitucionPostulante institucion = postulantesRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
                if (institucion == null)
                {
                    TempData["message"] = "institucionNoExiste";

                    TempData["texto"] = string.Format("La Institución con el ID: " + InstitucionPostulanteID.ToString() + " no existe");
                    return RedirectToAction("Index", "Home");
                }

                // MvcHtmlString.Create(...).ToString() returns the text as given, so Comentario
                // holds motivo unchanged.
                institucion.Comentario = MvcHtmlString.Create(motivo).ToString();

                try
                {
                    postulantesRepository.CambiarEstado(InstitucionPostulanteID, "MEMORIA-RECHAZADA", currentUserId);
                }
                catch (Exception ex)
                {
                    TempData["message"] = "error";

                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "error" });
                }
                //Enviar E-mail
                var org = InstitucionPublicaRepository.GetInstitucionById(institucion.InstitucionID);

                try
                {
                    // RechazarMemoriaEmail reads the reason from ViewBag.motivo, so this
                    // assignment must come before the call.
                    ViewBag.motivo = institucion.Comentario;
                    RechazarMemoriaEmail(org);
                }
                catch (Exception ex)
                {
                    TempData["message"] = "emailNoEnviado";
                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "emailNoEnviado", texto = "Ocurrió un error inesperado: " + ex.Message, tipo = "error" });
                }
                TempData["mensaje"] = "emailEvniado";
                TempData["texto"] = string.Format("Se ha enviado a la institución {0} un correo con la notificación", institucion.InstitucionNombre);
                return RedirectToAction("Perfil", new { InstitucionPostulanteID = InstitucionPostulanteID, premioID = premioID, mensaje = "Email Enviado", tipo = "success", texto = "El mensaje fue enviado correctamente" });
            }
            return RedirectToAction("Index", "Home");
        }
        /// <summary>
        /// Active awards ordered by Descripcion, using PremioID as the value and Descripcion as the
        /// text. premioSeleccionado is preselected when it equals a PremioID.
        /// </summary>
        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var PremiosQuery = from e in postulantesRepository.Premios where e.Estado == true orderby e.Descripcion select e;
            ViewBag.PremioID = new SelectList(PremiosQuery, "PremioID", "Descripcion", premioSeleccionado);
        }

        private void PoblarGuiasDropDownList(object premioSeleccionado = null)
        {
            var GuiasQuery = from e in postulantesRepository.Guia where e.Estado == true orderby e.Descripcion select e;
            ViewBag.GuiaID = new SelectList(GuiasQuery, "GuiaID", "Descripcion", premioSeleccionado);
        }

        /// <summary>
        /// Active teams ordered by Descripcion but shown by Nombre, for the assignment form in
        /// ListaEquiposEvaluadores.
        /// </summary>
        private void PoblarEquiposDropDownList(object equipoSeleccionado = null)
        {
            var query = from e in EquipoRepository.Equipos where e.Estado == true orderby e.Descripcion select e;
            ViewBag.EquipoID = new SelectList(query, "EquipoID", "Nombre", equipoSeleccionado);

        }

        /// <summary>
        /// Sends one HTML message to the postulation's own Email, naming its responsible official
        /// and institution. Send errors are caught, and only the outcome text reaches TempData
        /// MensajeEmail. A null postulation sends nothing.
        /// </summary>
        private void ReciboCompromisoPostulacionEmail(InstitucionPostulante institucionPostulante)
        {
            if (institucionPostulante != null)
            {
                var body = String.Format("Señor(a) {0} representante de(l) {1} , le informamos que hemos recibido<strong>el compromiso de postulación</strong> donde expresa la intención de postular al Premio Nacional a la Calidad. Le estaremos notificando sobre los resultados de la revisión y su nivel de cumplimiento.", institucionPostulante.FucionarioResponsable, institucionPostulante.InstitucionNombre);
                GMailer mailer = new GMailer();
                mailer.ToEmail = institucionPostulante.Email;
                mailer.Subject = "SGP - Compromiso Postulación";
                mailer.Body = body;
                mailer.IsHtml = true;
                string mensaje = "";
                try
                {
                    mailer.Send();
                    mensaje = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = mensaje;
            }
        }

        /// <summary>
        /// Mails every user of the organism and then the organism's own address, reusing one
        /// GMailer whose recipient changes for each send. The text comes from the rejection
        /// template with the unit name and motivo substituted. An empty user list only sets a
        /// warning in TempData, and the organism address is still mailed. Each send overwrites
        /// TempData MensajeEmail, so only the last outcome survives.
        /// </summary>
        private void NoCumplePostulacionPIMPEmail(Organismo institucionPostulante, string motivo)
        {
            var message = "";
            var queryInstitucionPostulante = postulantesRepository.InstitucionPostulantes.FirstOrDefault(x => x
                .InstitucionID == institucionPostulante.OrganismoID);
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x
                .InstitucionPublicaID == institucionPostulante.OrganismoID).Select(x => x.Email);
            if (!queryEmails.Any())
            {
                TempData["MensajeEmail"] = "Hubo un error cargando los usuarios de esta unidad";
            }
            // The template is read from the physical application folder under
            // Content\EmailTemplates. A missing file throws before any mail is sent, and the
            // caller's catch turns that into an error redirect.
            var text = new StreamReader(Request.PhysicalApplicationPath + "Content\\EmailTemplates\\PIMP-Rechazada-Postulacion.html").ReadToEnd();
            var emailBody = replaceTextInEmailTemplate(text, institucionPostulante, motivo);
            var mailer = new GMailer();
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item;
                mailer.Subject = "Postulación al PIMP (Rechazada)";
                mailer.Body = emailBody;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send(3);
                    message = "Mensaje enviado al postulante del PIMP";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante del PIMP. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = institucionPostulante.Email;
            mailer.Subject = "Postulación al PIMP (Rechazada)";
            mailer.Body = emailBody;
            mailer.IsHtml = true;
            try
            {
                mailer.Send(3);
                message = "Mensaje enviado al postulante del PIMP";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante del PIMP. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }

        /// <summary>
        /// Acceptance counterpart of NoCumplePostulacionPIMPEmail. It uses the same recipients and
        /// per-send handling, with the acceptance template and only [nombre de la unidad] replaced.
        /// </summary>
        private void CumplePostulacionPIMPEmail(Organismo institucionPostulante)
        {
            var message = "";
            var queryInstitucionPostulante = postulantesRepository.InstitucionPostulantes.FirstOrDefault(x => x
                .InstitucionID == institucionPostulante.OrganismoID);
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x
                .InstitucionPublicaID == institucionPostulante.OrganismoID).Select(x => x.Email);
            if (!queryEmails.Any())
            {
                TempData["MensajeEmail"] = "Hubo un error cargando los usuarios de esta unidad";
            }
            var text = new StreamReader(Request.PhysicalApplicationPath + "Content\\EmailTemplates\\PIMP-Aceptada-Postulacion.html").ReadToEnd();
            var emailBody = replaceTextInEmailTemplate(text, institucionPostulante);
            var mailer = new GMailer();
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item;
                mailer.Subject = "Postulación al PIMP (aceptada)";
                mailer.Body = emailBody;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send(3);
                    message = "Mensaje enviado al postulante del PIMP";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante del PIMP. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = institucionPostulante.Email;
            mailer.Subject = "Postulación al PIMP (aceptada)";
            mailer.Body = emailBody;
            mailer.IsHtml = true;
            try
            {
                mailer.Send(3);
                message = "Mensaje enviado al postulante del PIMP";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante del PIMP. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }

        /// <summary>
        /// Builds the compromise-acceptance text inline with the organism name. It mails each
        /// organism user and then the organism address, overwriting TempData MensajeEmail after
        /// every attempt.
        /// </summary>
        private void CumpleCompromisoPostulacionEmail(Organismo org)
        {
            var message = "";
            var enlacePerfil = "http://sgp.example/sgp/InstitucionPostulante/Perfil/" + org.Nombre;
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID).Select(x => x.Email);
            if (!queryEmails.Any())
            {
                TempData["MensajeEmail"] = "Hubo un error cargando los usuarios de esta institución";
            }
            // The body is HTML, matching IsHtml set on each send below.
            var body = String.Format("<p>Señores {0}, hemos determinado que el compromiso de postulación <strong> cumple con los requisitos establecidos,</strong> por lo que la organización inicia el proceso de postulación en la presente versión del Premio Nacional a la Calidad.</p><br/>", org.Nombre);
            var mailer = new GMailer();
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item;
                mailer.Subject = "SGP - Compromiso Postulación";
                mailer.Body = body;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send();
                    message = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = org.Email;
            mailer.Subject = "SGP - Compromiso Postulación";
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }

        /// <summary>
        /// Each recipient receives the inline body below, with motivo after MOTIVOS. The template
        /// read runs before any send, so a missing file stops the method with no mail sent.
        /// </summary>
        private void NoCumpleCompromisoPostulacionEmail(Organismo org, string motivo)
        {
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);
            string message = "";
            var text = new StreamReader(Request.PhysicalApplicationPath + "Content\\EmailTemplates\\PIMP-Aceptada-Postulacion.html").ReadToEnd();
            var emailBody = replaceTextInEmailTemplate(text, org, motivo);
            string body = String.Format("Señores {0}, Hemos determinado que su compromiso de postulación <strong>no cumple</strong> con los requisitos establecidos, por lo que deberá aplicar las correcciones señaladas y remitirlo antes de concluir el plazo establecido. <br /> MOTIVOS: {1}", org.Nombre, motivo);
            var mailer = new GMailer();
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item.Email;
                mailer.Subject = "SGP - Compromiso de Postulación";
                mailer.Body = body;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send();
                    message = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = org.Email;
            mailer.Subject = "SGP - Compromiso Postulación";
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }

        /// <summary>
        /// The reason comes from ViewBag.motivo, which RechazarMemoria sets just before the call.
        /// Left unset, String.Format renders it as empty. User mails carry the subject SGP -
        /// Notificación, while the organism address gets Remisión de Memoria.
        /// </summary>
        private void RechazarMemoriaEmail(Organismo org)
        {
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);
            string message = "";
            var body = String.Format("Señores {0}, hemos determinado que la memoria de postulación <strong>no cumple</strong> con los requisitos establecidos, por lo que deberá aplicar las correcciones señaladas y remitirlo antes de concluir el plazo fijado. <br /> MOTIVOS: {1}", org.Nombre, ViewBag.motivo);
            var mailer = new GMailer();
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item.Email;
                mailer.Subject = "SGP - Notificación";
                mailer.Body = body;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send();
                    message = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = org.Email;
            mailer.Subject = "Remisión de Memoria";
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }

        /// <summary>
        /// Subject and HTML flag are set once before the loop because they are the same for every
        /// recipient; only ToEmail and Body change. The award's Descripcion names the award in the
        /// text.
        /// </summary>
        private void AceptarMemoriaEmail(Organismo org, Premio p)
        {
            var queryEmails = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);
            string message = "";
            var body = String.Format("<p>Señores {0}, hemos determinado que la memoria de postulación <strong> cumple con los requisitos establecidos,</strong> por lo que la organización inicia el proceso de postulación en la presente versión del {1}.</p><br/>", org.Nombre, p.Descripcion);
            var mailer = new GMailer();
            mailer.Subject = "SGP - Notificación";
            mailer.IsHtml = true;
            foreach (var item in queryEmails)
            {
                mailer.ToEmail = item.Email;
                mailer.Body = body;
                try
                {
                    mailer.Send();
                    message = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    message = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = message;
            }
            mailer.ToEmail = org.Email;
            mailer.Body = body;
            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                message = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = message;
        }
        /// <summary>
        /// Finds each bracketed token with a lazy match, so [a] and [b] match separately rather
        /// than as one span. Only [nombre de la unidad] is replaced, and other tokens stay as they
        /// are. Replace swaps all occurrences at once, so a token seen again later changes nothing.
        /// Example: Hola [nombre de la unidad], ver [Motivo] with Nombre Unidad Norte gives Hola
        /// Unidad Norte, ver [Motivo].
        /// </summary>
        string replaceTextInEmailTemplate(string emailBody, Organismo org)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"\[(.*?)\]");
            var matches = regex.Matches(emailBody);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                switch (match.Value)
                {
                    case "[nombre de la unidad]":
                        emailBody = emailBody.Replace(match.Value, org.Nombre);
                        break;
                }
            }
            return emailBody;
        }

        /// <summary>
        /// Runs the scoring procedure for one award and postulation through the EF context, with
        /// both values passed as Npgsql parameters. ToList loads the rows into the result field
        /// before returning, ready for the evaluator branch of Index.
        /// </summary>
        private void PuntuacionesTotales(int premioId, int institucionId)
        {
            var consultaSinParametros = db.Database.SqlQuery<sp_CalculoPuntuacion>("sp_CalcularPuntuacion");
            var res1 = new NpgsqlParameter("@premioID", premioId);
            var res2 = new NpgsqlParameter("@institucionid", institucionId);
            result = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", res1, res2).ToList();
        }
        /// <summary>
        /// Same as the two-argument overload, plus [Motivo] replaced by motivo. A null motivo
        /// removes the token, because String.Replace treats a null replacement as empty.
        /// </summary>
        string replaceTextInEmailTemplate(string emailBody, Organismo org, string motivo)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"\[(.*?)\]");
            var matches = regex.Matches(emailBody);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                switch (match.Value)
                {
                    case "[nombre de la unidad]":
                        emailBody = emailBody.Replace(match.Value, org.Nombre);
                        break;
                    case "[Motivo]":
                        emailBody = emailBody.Replace(match.Value, motivo);
                        break;
                }
            }
            return emailBody;
        }

        /// <summary>
        /// Serializes the postulation with PreserveReferencesHandling.Objects, which writes $id and
        /// $ref markers so navigation properties pointing back at the same objects do not loop. The
        /// result is a string that Json() encodes again, so the client receives a JSON string
        /// literal whose content must be parsed a second time.
        /// </summary>
        public ActionResult GetInstitucionInfo(int id)
        {
            var jsonString = JsonConvert.SerializeObject(postulantesRepository.GetInstitucionPostulanteById(id),
                                                         Formatting.Indented,
                                                         new JsonSerializerSettings
                                                         {
                                                             PreserveReferencesHandling = PreserveReferencesHandling.Objects
                                                         }
                                                    );

            return Json(jsonString, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Public action that returns true once both steps finish. It first runs stored procedure
        /// dbo.sp_RemoverGuiaPostulantesPuntuacion on its own Npgsql connection, built from the
        /// EFDbContext connection string. The EquipoEvaluador row is updated only after that
        /// succeeds, so an exception from the procedure leaves the row unchanged.
        /// </summary>
        public bool RemoverDatosMemoriaFromEquipoAndEvaluador(int id, int eeid)
        {
            using (NpgsqlConnection cn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["EFDbContext"].ConnectionString))
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand("dbo.sp_RemoverGuiaPostulantesPuntuacion", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // id is sent as @institucionId. eeid is used only for the team row below.
                    cmd.Parameters.Add("@institucionId", NpgsqlDbType.Integer).Value = id;
                    cn.Open();
                    cmd.ExecuteNonQuery();
                    cn.Close();
                }
            }

            //una vez removida toda la informacion de aquella guia, el equipo evaluador se vuelve a poner disponible
            //actualiza equipoevaluador
            var equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.EquipoEvaluadorID == eeid);
            // Estado false and a null EquipoID detach the team. The save records the current
            // user's id.
            equipoEvaluador.Estado = false;
            equipoEvaluador.EquipoID = null;
            EquipoEvaluadorRepository.GuardarEquipoEvaluador(equipoEvaluador, User.Identity.GetUserId());

            return true;
        }
        /// <summary>
        /// Twin of PuntuacionesTotales that writes the Puntuacion field instead, which the jury and
        /// secretary branches of Index read right after calling it.
        /// </summary>
        void sp_CalculoPuntuacion(int premioId, int institucionId)
        {
            var consultaSinParametros = db.Database.SqlQuery<sp_CalculoPuntuacion>("sp_CalculoPuntuacion");
            var res1 = new NpgsqlParameter("@premioID", premioId);
            var res2 = new NpgsqlParameter("@institucionid", institucionId);
            Puntuacion = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", res1, res2).ToList();
        }
    }
}
