/*
 * Drives the jury's review of an applicant institution in the award type whose Siglas are "PIMP".
 * Index and ComentarCriterio load the institution's guide entries together with jury comments.
 * Those comments are kept as a JSON array in the ComentarioJurado column of the institution's
 * active (Estado true) GuiaPostulantePuntuacionPimp row, and GuardarComentariosJuradoJson merges
 * one criterion's comment back into that same JSON. IniciarEvaluacion and the next/previous
 * actions locate a guide entry in an ordered list and send the browser to GenerarComentarios.
 * GenerarComentarios renders the RevisarSubCriterio view with that entry's evidence and any
 * comment the current evaluator already stored in the entry's own JSON. VerEvidencia serves a
 * stored evidence file, and all data comes through the repositories handed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.WebUI.Models;
using ProyectoCalidad.Domain.Entities;
using System.IO;
using Newtonsoft.Json;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class GuiaPostulantePimpController : Controller
    {
        public List<sp_CalcularPuntuacionSubCriterios> result;
        public List<sp_CalcularPuntuacionSubCriteriosPostVisita> resultPostVisita;
        public List<sp_CalculoPuntuacion> resultCriterio;
        IGuiaPostulantesRepository guiapostulantesRepository;
        IPremioRepository PremioRepository;
        IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        IGuiaRepository GuiaRepository;
        IUsuariosRepository UsuarioRepository;
        IEvaluadorPremioRepository EvaluadorPremioRepository;
        IEquiposRepository EquipoRepository;
        IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        IMemoriaGuiaPostulanteRepository MemoriaGuiaPostulanteRepository;
        IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        IEvidenciasRepository EvidenciaRepository;
        IEjemplosRepository EjemploRepository;
        IGuiaPostulantePuntuacionPimpRepository GuiaPostulantePuntuacionPimpRepository;
        IJuradoInstitucionRepository JuradoInstitucionRepository;
        ICriteriosRepository CriterioRepository;
        IJuradoRepository JuradoRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        /// <summary>
        /// Stores each injected repository in its field; every action reads and writes entities
        /// only through these.
        /// </summary>
        public GuiaPostulantePimpController(IGuiaRepository GuiaRepo, IGuiaPostulantesRepository guiapostulantesRepo, IPremioRepository PremioRepo, IEjemplosRepository ejemploRepository, IInstitucionPostulanteRepository InstitucionPostulanteRepo, IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, IJuradoInstitucionRepository juradoInstitucionRepository, IGuiaPostulantePuntuacionPimpRepository guiaPostulantePuntuacionPimpRepository, ICriteriosRepository criterioRepository, IJuradoRepository juradoRepository, IEvidenciasRepository evidenciaRepository)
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
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            GuiaPostulantePuntuacionPimpRepository = guiaPostulantePuntuacionPimpRepository;
            JuradoInstitucionRepository = juradoInstitucionRepository;
            CriterioRepository = criterioRepository;
            JuradoRepository = juradoRepository;
        }

        [Authorize]
        public ActionResult Index(int? InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSelecionado, string mensaje = "", string texto = "", string tipo = "")
        {
            // Both the user record and the jury record are looked up by the identity's user id;
            // the Role read from the user record decides below which list the view gets.
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId());
            GuiaPostulantePimpModel model = new GuiaPostulantePimpModel();

            // Mensajes carries the optional notice passed in the query string so the view can show
            // it; all three parts default to empty strings.
            Mensajes msj = new Mensajes
            {
                mensaje = mensaje,
                texto = texto,
                tipo = tipo
            };

            ViewBag.mensaje = msj;
            ViewBag.CriterioSeleccionado = criterioSelecionado;

            if (User.Identity.IsAuthenticated)
            {
                // The institution must belong to an award whose type Siglas is "PIMP"; its
                // PremioID restricts the jury's guide list, and its name goes to the view.
                var ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID && x.Premio.TipoPremio.Siglas == "PIMP").FirstOrDefault();
                // Only the active scoring row (Estado true) for the institution is read;
                // FirstOrDefault takes the first if several are active, and null is passed to the
                // model unchanged when none exists.
                var guiaPostulantePuntuacion = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.Where(x => x.Estado && x.InstitucionPostulanteID == InstitucionPostulanteID ).FirstOrDefault();
                ViewBag.NombreIp = ip.InstitucionNombre;
                // Jury members and administrators get the guide entries of this award and
                // institution plus the parsed comments; any other role falls through to the plain
                // list below.
                if (user.Role == "JURADO" || user.Role == "ADMIN")
                {
                    var guiaList = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID ==  ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
                    List<ComentariosJuradoModel> comentariosJuradoModelList = new List<ComentariosJuradoModel>();
                    // ComentarioJurado holds a JSON array of ComentariosJuradoModel, one per
                    // criterion; when the row or the text is missing, the view receives an empty
                    // list rather than null.
                    if(guiaPostulantePuntuacion != null && !String.IsNullOrEmpty(guiaPostulantePuntuacion.ComentarioJurado)) 
                    {
                        comentariosJuradoModelList = JsonConvert.DeserializeObject<List<ComentariosJuradoModel>>(guiaPostulantePuntuacion.ComentarioJurado);
                    }
                    model.GuiaPostulantes = guiaList;
                    model.GuiaPostulantePuntuacionPimp = guiaPostulantePuntuacion;
                    model.ComentariosJuradoModel = comentariosJuradoModelList;

                    return View(model);
                }

                // Other roles see every guide entry of the institution regardless of award,
                // without jury comments, and with the preliminar flag set to an empty string.
                ViewBag.preliminar = "";
                var guiasVerificacion = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();

                model.GuiaPostulantes = guiasVerificacion;
                model.GuiaPostulantePuntuacionPimp = guiaPostulantePuntuacion;

                return View(model);
            }

            // Reached only for unauthenticated requests; the Login action receives the warning
            // through the same mensaje/texto/tipo parameters that Index accepts.
            return RedirectToAction("Login", "Account", new
            {
                mensaje = "Debe iniciar sesión",
                texto = "",
                tipo = "warning"
            });
        }

        /// <summary>
        /// Builds the same model as the jury branch of Index for one institution, and also puts the
        /// selected criterion entity in ViewBag.c so the view can show which criterion is being
        /// commented.
        /// </summary>
        public ActionResult ComentarCriterio(int CriterioID, int institucionPostulanteID, string criterioSelecionado, string mensaje = "", string texto = "", string tipo = "")
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId());
            GuiaPostulantePimpModel model = new GuiaPostulantePimpModel();

            Mensajes msj = new Mensajes
            {
                mensaje = mensaje,
                texto = texto,
                tipo = tipo
            };

            ViewBag.mensaje = msj;
            ViewBag.CriterioSeleccionado = criterioSelecionado;
            ViewBag.c = CriterioRepository.Criterios.Where(x => x.CriterioID == CriterioID).FirstOrDefault();

            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID && x.Premio.TipoPremio.Siglas == "PIMP").FirstOrDefault();
            var guiaPostulantePuntuacion = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.Where(x => x.Estado && x.InstitucionPostulanteID == institucionPostulanteID).FirstOrDefault();
            var guiaList = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
            List<ComentariosJuradoModel> comentariosJuradoModelList = new List<ComentariosJuradoModel>();
            if (guiaPostulantePuntuacion != null && !String.IsNullOrEmpty(guiaPostulantePuntuacion.ComentarioJurado))
            {
                comentariosJuradoModelList = JsonConvert.DeserializeObject<List<ComentariosJuradoModel>>(guiaPostulantePuntuacion.ComentarioJurado);

            }
            model.GuiaPostulantes = guiaList;
            model.GuiaPostulantePuntuacionPimp = guiaPostulantePuntuacion;
            model.ComentariosJuradoModel = comentariosJuradoModelList;

            return View(model);
        }

        public ActionResult IniciarEvaluacion(int subCriterioID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            // Picks the first guide entry for the subcriterion and institution and opens it in
            // GenerarComentarios, passing its EjemploID as id; the criterion selection is passed
            // through unchanged.
            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == subCriterioID && x.InstitucionPostulanteID == InstitucionPostulanteID).FirstOrDefault();
            return RedirectToAction("GenerarComentarios", new { id = gp.EjemploID, guiaPostulanteID = gp.GuiaPostulanteID, InstitucionPostulanteID, criterioSeleccionado });
        }

        /// <summary>
        /// Loads one guide entry, works out whether it has neighbours, and shows it for review. The
        /// view model is either a fresh one or the current evaluator's saved comment taken from the
        /// entry's Comentario JSON.
        /// </summary>
        public ActionResult GenerarComentarios(int id, int guiaPostulanteID, int InstitucionPostulanteID, string criterioSeleccionado)
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var ip = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).FirstOrDefault();
            ViewBag.ipNombre = ip.InstitucionNombre;
            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.GuiaPostulanteID == guiaPostulanteID).FirstOrDefault();
            // The evaluator is the first evaluator-award row for the current user, across all
            // awards. When there is none, EvaluadorID keeps its default and no saved comment is
            // looked up.
            var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == user.Id).FirstOrDefault();
            ComentariosEvaluadoresViewModel model = new ComentariosEvaluadoresViewModel();
            if (evaluador != null)
            {
                model.EvaluadorID = evaluador.EvaluadorPremioID;
            }

            model.EjemploID = id;
            model.GuiaPostulanteID = guiaPostulanteID;
            model.PremioID = gp.PremioID;
            model.Siglas = ip.Premio.TipoPremio.Siglas;

            // Ordering by criterion, subcriterion and example codes defines the reading order, the
            // same one used by GuardarAndSiguienteEjemplo and AnteriorEjemplo.
            List<GuiaPostulantes> guiaList = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            // SkipWhile drops entries up to the current one and Skip(1) drops the current one, so
            // FirstOrDefault yields its successor or null. For the order [10, 11, 12], current 11
            // yields 12, and current 12 yields null.
            var guiaPostulantes = guiaList.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

            // Reverse works in place on the list, so after it the same pattern yields the
            // predecessor: the reversed list [12, 11, 10] with current 11 gives 10.
            guiaList.Reverse();
            var guiaPostulantesBefore = guiaList.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

            // siguiente and anterior tell the view whether the next/previous controls have a
            // target; at the first entry anterior is false, and at the last entry siguiente is
            // false.
            if (guiaPostulantes != null)
            {
                ViewBag.siguiente = true;
            }
            else
            {
                ViewBag.siguiente = false;
            }

            if (guiaPostulantesBefore != null)
            {
                ViewBag.anterior = true;
            }
            else
            {
                ViewBag.anterior = false;
            }

            // Only evidence whose Estado is null is shown, with the newest FechaAgregada first.
            var evidencias = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == gp.GuiaPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada).ToList();


            ViewBag.evidencias = evidencias;
            ViewBag.criterioSeleccionado = criterioSeleccionado;
            ViewBag.ejemplo = gp;
            ViewBag.ipID = InstitucionPostulanteID;
            // Select followed by FirstOrDefault yields the default value of JuradoID when the user
            // is not on this award's jury.
            ViewBag.juradoID = JuradoRepository.Jurado.Where(x => x.UsuarioId == user.Id && x.PremioID == gp.PremioID).Select(x => x.JuradoID).FirstOrDefault();

            // An entry with no Comentario has nothing saved, so the fresh model is shown.
            // Otherwise Comentario is parsed as a JSON array of evaluator comments, matched below
            // by EvaluadorID.
            if (String.IsNullOrEmpty(gp.Comentario))
            {
                return View("RevisarSubCriterio", model);
            }
            else
            {
                List<ComentariosEvaluadoresViewModel> comentarioEvaluadores = JsonConvert.DeserializeObject<List<ComentariosEvaluadoresViewModel>>(gp.Comentario);

                if (evaluador != null)
                {
                    var comEvaluador = comentarioEvaluadores.Where(x => x.EvaluadorID == evaluador.EvaluadorPremioID).FirstOrDefault();
                    if (comEvaluador == null)
                    {
                        return View("RevisarSubCriterio", model);
                    }
                    else
                    {
                        // The stored comment replaces the fresh model, so the view sees the
                        // EjemploID, GuiaPostulanteID and other values saved with it rather than
                        // the ones set above.
                        return View("RevisarSubCriterio", comEvaluador);
                    }
                }
                else
                {
                    return View("RevisarSubCriterio", model);
                }
            }
        }

        /// <summary>
        /// Accepts only POST with an anti-forgery token, restricted by the attribute to PIMP jury.
        /// Returns true when the comment was stored, and false when the user is not authenticated
        /// or not assigned to the scoring row.
        /// </summary>
        [HttpPost]
        [AuthorizedJurado(Siglas = "PIMP")]
        [ValidateAntiForgeryToken]
        public bool GuardarComentariosJuradoJson(ComentariosJuradoModel model, int InstitucionPostulanteID)
        {
            if (User.Identity.IsAuthenticated)
            {
                List<ComentariosJuradoModel> comentariosJuradoModelList = new List<ComentariosJuradoModel>();
                List<ComentariosJuradoModel> comentariosJuradoMasterList = new List<ComentariosJuradoModel>();
                string json = "";

                // The scoring row is found by the InstitucionPostulanteID inside the posted model,
                // not by the separate parameter.
                GuiaPostulantePuntuacionPimp guiaPostulantePuntuacionPimp = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.Where(x => x.InstitucionPostulanteID == model.InstitucionPostulanteID && x.Estado).FirstOrDefault();
                string usuarioId = User.Identity.GetUserId();
                // The save is refused unless a JuradoInstitucion row with the scoring row's
                // JuradoInstitucionID belongs to a jury member whose UsuarioId is the current
                // user.
                if (guiaPostulantePuntuacionPimp == null || !JuradoInstitucionRepository.JuradoInstitucion.Any(x => x.JuradoInstitucionID == guiaPostulantePuntuacionPimp.JuradoInstitucionID && x.Jurado.UsuarioId == usuarioId))
                {
                    return false;
                }
                // With existing JSON, the posted comment is merged: an entry with the same
                // CriterioID is updated, otherwise the model is appended. With no JSON, a new
                // one-element array is written.
                if (!String.IsNullOrEmpty(guiaPostulantePuntuacionPimp.ComentarioJurado))
                {
                    ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

                    var criterio = CriterioRepository.Criterios.Where(x => x.CriterioID ==  model.CriterioID).FirstOrDefault();
                    comentariosJuradoMasterList = JsonConvert.DeserializeObject<List<ComentariosJuradoModel>>(guiaPostulantePuntuacionPimp.ComentarioJurado);
                    // Only the first entry for the criterion is replaced. Removing it and adding
                    // it back moves it to the end, so saving criterion 1 into [c1, c2] yields [c2,
                    // c1'].
                    var verificadorComentario = comentariosJuradoMasterList.Where(x => x.CriterioID == criterio.CriterioID).FirstOrDefault();
                    if (verificadorComentario != null)
                    {
                        comentariosJuradoMasterList.Remove(verificadorComentario);
                        verificadorComentario.JuradoID = model.JuradoID;
                        verificadorComentario.CriterioID = model.CriterioID;
                        verificadorComentario.PuntosFuertes = model.PuntosFuertes;
                        verificadorComentario.AreaMejora = model.AreaMejora;
                        verificadorComentario.InstitucionPostulanteID = model.InstitucionPostulanteID;
                        comentariosJuradoMasterList.Add(verificadorComentario);

                        json = JsonConvert.SerializeObject(comentariosJuradoMasterList);
                    }
                    else
                    {
                        comentariosJuradoMasterList.Add(model);
                        json = JsonConvert.SerializeObject(comentariosJuradoMasterList);
                    }
                }
                else
                {
                    comentariosJuradoModelList.Add(model);
                    json = JsonConvert.SerializeObject(comentariosJuradoModelList);
                }


                // The whole array is written back and saved with the current user id; comments for
                // the other criteria are kept exactly as read.
                guiaPostulantePuntuacionPimp.ComentarioJurado = json;
                GuiaPostulantePuntuacionPimpRepository.GuardarJuradoPimpPuntuacion(guiaPostulantePuntuacionPimp, User.Identity.GetUserId());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Advances to the entry after guiaPostulanteID and redirects to GenerarComentarios, using
        /// that entry's CriterioID as the selection. At the last entry it redirects to the current
        /// entry instead.
        /// </summary>
        [AllowAnonymous]
        public ActionResult SiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {

            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.SubCriterioID).ToList();
            var guiaPostulantes = gp.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

            if (guiaPostulantes != null)
            {
                return RedirectToAction("GenerarComentarios", new { id = guiaPostulantes.EjemploID, guiaPostulanteID = guiaPostulantes.GuiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = guiaPostulantes.CriterioID.ToString() });
            }
            else
            {
                var actual = gp.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
                return RedirectToAction("GenerarComentarios", new { id = actual.EjemploID, guiaPostulanteID = guiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = actual.CriterioID.ToString() });
            }
        }

        /// <summary>
        /// Performs the same successor lookup as the other navigation actions but returns the
        /// GenerarComentarios URL as text instead of redirecting. When the entry is the last one,
        /// it returns the URL of the current entry.
        /// </summary>
        public string GuardarAndSiguienteEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            var guiaPostulantes = gp.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();


            if (guiaPostulantes != null)
            {
                return Url.Action("GenerarComentarios", new { id = guiaPostulantes.EjemploID, guiaPostulanteID = guiaPostulantes.GuiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = guiaPostulantes.CriterioID.ToString() });
            }
            else
            {
                var actual = gp.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
                return Url.Action("GenerarComentarios", new { id = actual.EjemploID, guiaPostulanteID = guiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = actual.CriterioID.ToString() });
            }
        }

        /// <summary>
        /// Reverses the ordered list so the entry found by SkipWhile/Skip(1) is the previous one;
        /// at the first entry it stays on the current one.
        /// </summary>
        [AllowAnonymous]
        public ActionResult AnteriorEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
        {
            var gp = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();

            gp.Reverse();
            var guiaPostulantes = gp.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

            if (guiaPostulantes != null)
            {
                return RedirectToAction("GenerarComentarios", new { id = guiaPostulantes.EjemploID, guiaPostulanteID = guiaPostulantes.GuiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = guiaPostulantes.CriterioID.ToString() });
            }
            else
            {
                var actual = gp.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
                return RedirectToAction("GenerarComentarios", new { id = actual.EjemploID, guiaPostulanteID = guiaPostulanteID, institucionPostulanteID = institucionPostulanteID, criterioSeleccionado = actual.CriterioID.ToString() });
            }
        }

        /// <summary>
        /// Serves an evidence file inline, looked up by its record id.
        /// </summary>
        [HttpGet]
        public ActionResult VerEvidencia(int id)
        {
            string rutaEvidencia = EvidenciaRepository.GetEvidenciaById(id).RutaEvidencia;

            // Only the file name is kept from RutaEvidencia and joined to ~/Evidencias/, so any
            // directory part of the stored path does not affect where the file is read.
            string nombreArchivo = Path.GetFileName(rutaEvidencia);
            string rutaCarpeta = Server.MapPath("~/Evidencias/");
            string rutaCompleta = rutaCarpeta + nombreArchivo;

            if (System.IO.File.Exists(rutaCarpeta + nombreArchivo))
            {
                string extencion = Path.GetExtension(nombreArchivo);
                extencion = extencion.ToLower();
                // Both .jpg and .png are sent as image/jpeg; every other extension is sent as
                // application/pdf.
                if (extencion == ".jpg" || extencion == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreArchivo);
                    return File(rutaCompleta, "image/jpeg");
                }
                else
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreArchivo);
                    return File(rutaCompleta, "application/pdf");
                }
            }
            else
            {
                // When the file is not found, the NoExiste view is shown with ViewBag.error set to
                // true.
                ViewBag.error = true;
                return View("NoExiste");
            }
        }
    }
}
