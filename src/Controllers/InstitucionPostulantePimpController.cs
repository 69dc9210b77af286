/*
 * Serves the PIMP jury area: it lists applicant institutions for a jury member or an
 * administrative user, and streams stored report and memoir files from the server's disk. Index is
 * the hub. When a file is missing, the file actions redirect back to it with mensaje, texto and
 * tipo route values, and Index copies those into a Mensajes object in ViewBag.mensaje for the
 * view. Index looks up the signed-in user and that user's Jurado through the repositories and
 * keeps them in the user and jurado fields. A siglas value other than "PIMP" signs the user out
 * through LogOff.
 */
namespace ProyectoCalidad.WebUI.Controllers
{
    using Microsoft.AspNet.Identity;
    using ProyectoCalidad.Domain.Abstract;
    using ProyectoCalidad.Domain.Entities;
    using ProyectoCalidad.Domain.Utilities;
    using ProyectoCalidad.WebUI.Models;
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using System.IO;

    public class InstitucionPostulantePimpController : Controller
    {
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private readonly IMemoriaGuiaPostulanteRepository MemoriaRepository;
        /// <summary>
        /// Filled in by Index from the signed-in identity; no other action reads them.
        /// </summary>
        private ApplicationUser user;
        private Jurado jurado;
        public InstitucionPostulantePimpController(IInstitucionPostulanteRepository institucionPostulanteRepository,
            IJuradoRepository juradoRepository, IUsuariosRepository usuarioRepository,
            IJuradoInstitucionRepository juradoInstitucionRepository, IMemoriaGuiaPostulanteRepository memoriaRepository)
        {
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            JuradoRepository = juradoRepository;
            UsuarioRepository = usuarioRepository;
            JuradoInstitucionRepository = juradoInstitucionRepository;
            MemoriaRepository = memoriaRepository;
        }
        /// <summary>
        /// The action also compares its own siglas argument to "PIMP" and signs out on any other
        /// value, even though the attribute names the same code.
        /// </summary>
        [AuthorizedJurado(Siglas = "PIMP")]
        public ActionResult Index(string siglas, string mensaje = "", string texto = "", string tipo = "")
        {
            if (siglas != "PIMP")
            {
                return LogOff();
            }
            // Both lookups use the signed-in user's identity; a user without a Jurado row falls
            // through to the administrative branch below.
            user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            jurado = JuradoRepository.GetJuradoByUsuarioId(user.Id);
            var message = new Mensajes();
            if (jurado != null)
            {
                // Only a jury member whose Premio's TipoPremio.Siglas equals the requested code
                // gets a list; a member of another award gets the error message and a view with no
                // model.
                if (jurado.Premio.TipoPremio.Siglas == siglas)
                {
                    var institucionPostulante = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.Premio.TipoPremio.Siglas == siglas).ToList();
                    // Only active assignments (Estado true) for this jury member on the same award
                    // type count as selected.
                    var juradoAsignadas = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.Premio.TipoPremio.Siglas == siglas
                    && x.JuradoID == jurado.JuradoID && x.Estado == true).ToList();
                    var model = new InstitucionPostulantePimpModel();
                    if (jurado.Presidente == true)
                    {
                        // Splits the award's applicants by whether an assignment row points at
                        // their InstitucionPostulanteID, e.g. applicants 1, 2, 3 with an
                        // assignment to 2 give noSelecionada [1, 3] and selecionadas [2].
                        var noSelecionada = institucionPostulante.Where(item => !juradoAsignadas.Any(a => a.InstitucionPostulanteID.Equals(item.InstitucionPostulanteID))).ToList();
                        var selecionadas = institucionPostulante.Where(item => juradoAsignadas.Any(a => a.InstitucionPostulanteID.Equals(item.InstitucionPostulanteID))).ToList();
                        model.Jurado = jurado;
                        model.Usuario = user;
                        model.InstitucionPostulantes = noSelecionada;
                        model.Selecionadas = selecionadas;
                    }
                    else
                    {
                        // A non-president gets only the institutions assigned to them, in
                        // Selecionadas; InstitucionPostulantes is not set in this branch.
                        var noSelecionada = institucionPostulante.Where(item => !juradoAsignadas.Any(a => a.InstitucionPostulanteID.Equals(item.InstitucionPostulanteID))).ToList();
                        var selecionadas = institucionPostulante.Where(item => juradoAsignadas.Any(a => a.InstitucionPostulanteID.Equals(item.InstitucionPostulanteID))).ToList();
                        model.Jurado = jurado;
                        model.Usuario = user;
                        model.Selecionadas=selecionadas;
                    }

                    // The optional query values, supplied by the redirects from the file actions,
                    // reach the view as the message to display.
                    message.mensaje = mensaje;
                    message.texto = texto;
                    message.tipo = tipo;
                    ViewBag.mensaje = message;
                    return View(model);
                }
                else
                {
                    message.mensaje = "Premio incorrecto";
                    message.texto = "Este jurado no pertenece al PIMP ";
                    message.tipo = "error";
                    ViewBag.mensaje = message;
                    return View();
                }
            }
            else
            {
                // Without a Jurado row, only the ADMIN and SECRETARIA-JURADO roles see a list:
                // every applicant of this award whose Estado contains "DELIBERA", with Jurado left
                // null in the model.
                if (user.Role == "ADMIN" || user.Role == "SECRETARIA-JURADO")
                {
                    var institucionPostulante = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.Estado.Contains("DELIBERA") && x.Premio.TipoPremio.Siglas == siglas).ToList();
                    var model = new InstitucionPostulantePimpModel();
                    model.Jurado = jurado;
                    model.Usuario = user;
                    model.InstitucionPostulantes = institucionPostulante;

                    message.mensaje = mensaje;
                    message.texto = texto;
                    message.tipo = tipo;
                    ViewBag.mensaje = message;
                    return View(model);
                }
                else
                {
                    message.mensaje = "No se encontró el jurado";
                    message.texto = "El miembro del jurado no se pudo encontrar";
                    message.tipo = "error";
                    ViewBag.mensaje = message;
                    return View();
                }
            }



        }
        [AuthorizedJurado(Siglas = "PIMP")]
        public ActionResult VerinformeRetornoFinal(int InstitucionPostulanteID)
        {
            // The report file name is stored in the applicant's ComentarioCoordinador field and is
            // joined to ~/Informes/ by plain string concatenation.
            InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            var rutaBase = Server.MapPath("~/Informes/");
            string rutaInforme = rutaBase + institucionPostulante.ComentarioCoordinador;
            // When the file is missing, the user returns to Index for the applicant's own award
            // code, with an error message carried in the route values.
            if (System.IO.File.Exists(rutaInforme) == false)
            {
                return RedirectToAction("Index", new
                {
                    siglas = institucionPostulante.Premio.TipoPremio.Siglas,
                    mensaje = "No hay documento",
                    texto = "No hay informe técnico provisto rellacionado con esta unidad.",
                    tipo = "error"
                });
            }
            // The inline disposition lets the browser display the PDF instead of downloading it;
            // the suggested name is fixed and has no extension.
            Response.AddHeader("Content-Disposition", "inline; filename=InformeRetornoFinal");
            return File(rutaInforme, "application/pdf");
        }
        [AuthorizedJurado(Siglas = "PIMP")]
        public ActionResult VerMemoria(int institucionPostulanteID)
        {
            // Several memoir rows can exist for one applicant; only the one with the latest
            // UltimaActualizacion is served.
            var memoria = MemoriaRepository.Memorias.Where(x => x.InstitucionPostulanteID == institucionPostulanteID)
                .OrderByDescending(x => x.UltimaActualizacion).FirstOrDefault();
            if (memoria == null)
            {
                return View("NoExiste");
            }
            string path = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);
            // A memoir marked "eliminado", or whose file is absent from ~/Memorias/, ends at the
            // NoExiste view with ViewBag.error set, unlike the case with no row at all.
            if (memoria.Estado != "eliminado" && System.IO.File.Exists(path) == true)
            {
                string fileExtension = Path.GetExtension(path);
                string fileName = Path.GetFileName(path);
                // The extension is lowered so that .JPG and .PNG also match; .jpg and .png are
                // both sent as image/jpeg, and any other extension is sent as application/pdf.
                fileExtension = fileExtension.ToLower();
                if (fileExtension == ".jpg" || fileExtension == ".png")
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                    return File(path, "image/jpeg");
                }
                Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                return File(path, "application/pdf");
            }

            ViewBag.error = true;
            return View("NoExiste");
        }

        /// <summary>
        /// Signs out of both the application and external cookie schemes, abandons the ASP.NET
        /// session, then sends the user to Home/Index.
        /// </summary>
        private ActionResult LogOff()
        {
            HttpContext.GetOwinContext().Authentication.SignOut("ApplicationCookie", "ExternalCookie");
            Session.Abandon();
            return RedirectToAction("Index", "Home");
        }
    }
}
