/*
 * Manages the general comment a jury member writes about an applicant institution. The listing
 * actions read the repository's Juradocomentarios set whole, by applicant, or by the signed-in
 * jury member. CrearJuradoComentario either redirects to editing an existing comment for that
 * applicant or builds a new, unsaved one prefilled from the applicant and the current jury member,
 * shown in the EditarJuradoComentario view. That form posts to GuardarJuradoComentario, which
 * checks ownership, saves, and redirects to the applicant list for the award's type code.
 */
namespace ProyectoCalidad.WebUI.Controllers
{
    using Microsoft.AspNet.Identity;
    using ProyectoCalidad.Domain.Abstract;
    using ProyectoCalidad.Domain.Entities;
    using ProyectoCalidad.WebUI.Models;
    using System;
    using System.Linq;
    using System.Net;
    using System.Web.Mvc;

    public class JuradoComentarioGeneralController : Controller
    {
        private readonly IJuradoComentarioGeneralRepository JuradoComentarioGeneralRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private readonly IUsuariosRepository UsuariosRepository;

        public JuradoComentarioGeneralController(IJuradoComentarioGeneralRepository juradoComentarioGeneralRepository,
                                            IInstitucionPostulanteRepository InstitucionPostulanteRepository,
                                            IPremioRepository PremioRepository, IJuradoRepository JuradoRepository,
                                            IJuradoInstitucionRepository JuradoInstitucionRepository,
                                            IUsuariosRepository UsuariosRepository)
        {
            JuradoComentarioGeneralRepository = juradoComentarioGeneralRepository;
            this.InstitucionPostulanteRepository = InstitucionPostulanteRepository;
            this.PremioRepository = PremioRepository;
            this.JuradoRepository = JuradoRepository;
            this.JuradoInstitucionRepository = JuradoInstitucionRepository;
            this.UsuariosRepository = UsuariosRepository;

        }

        // GET: JuradoComentarioGeneral
        public ActionResult Index()
        {
            var modelo = JuradoComentarioGeneralRepository.Juradocomentarios;
            return View(modelo);
        }

        /// <summary>
        /// With no id, the Index view is rendered without a model; otherwise only the first comment
        /// for that applicant is shown, which may be null.
        /// </summary>
        public ActionResult JuradoComentario(int? id)
        {
            if (id == null)
            {
                return View("Index");
            }
            var modelo = JuradoComentarioGeneralRepository.Juradocomentarios.FirstOrDefault(x => x.InstitucionPostulanteID == id);
            return View(modelo);
        }

        /// <summary>
        /// Filters by the jury member tied to the signed-in user; a user with no Jurado row gets
        /// the Index view with no model.
        /// </summary>
        public ActionResult IndexByJurado()
        {
            var jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId());
            if (jurado == null)
            {
                return View("Index");
            }
            var modelo = JuradoComentarioGeneralRepository.Juradocomentarios.Where(x => x.JuradoID == jurado.JuradoID);
            return View(modelo);
        }

        [Authorize(Roles = "JURADO")]
        public ActionResult CrearJuradoComentario(int InstitucionPostulanteID)
        {
            // The lookup is by applicant only, not by jury member, so a comment by any jury member
            // on this applicant sends the user to edit that comment; ownership is checked only
            // when saving.
            var juradoComentarios = JuradoComentarioGeneralRepository.Juradocomentarios.FirstOrDefault(x =>
                                                                      x.InstitucionPostulanteID == InstitucionPostulanteID);
            if (juradoComentarios != null)
            {
                return RedirectToAction("EditarJuradoComentario",
                    new { id = juradoComentarios.JuradoComentarioGeneralID });
            }
            // Nothing is saved here; the object only prefills the form. The lines below read
            // JuradoID and the award from the loaded entities, so they need both the applicant and
            // a Jurado for the current user to exist.
            var modelo = new JuradoComentarioGeneral(DateTime.Now)
            {
                InstitucionPostulanteID = InstitucionPostulanteID,
                FechaModificaicon = DateTime.Now,
                InstitucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID),
                Jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId())
            };
            modelo.JuradoID = modelo.Jurado.JuradoID;
            modelo.Premio = modelo.InstitucionPostulante.Premio;
            modelo.PremioID = modelo.InstitucionPostulante.Premio.PremioID;

            return View("EditarJuradoComentario", modelo);
        }

        public ActionResult EditarJuradoComentario(int? id)
        {
            if (id == null)
            {
                return View();
            }
            var modelo = JuradoComentarioGeneralRepository.GetJuradoComentarioGeneral(id);
            // The loaded entity is stamped with the current time before it is shown in the form.
            modelo.FechaModificaicon = DateTime.Now;
            return View(modelo);
        }

        [HttpPost]
        [Authorize(Roles = "JURADO")]
        [ValidateAntiForgeryToken]
        public ActionResult GuardarJuradoComentario(JuradoComentarioGeneral model)
        {
            var mensajes = new Mensajes();
            var jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId());
            // Returns 403 when the user has no Jurado row, when the posted JuradoID is not theirs,
            // or when the posted JuradoComentarioGeneralID belongs to another jury member's stored
            // comment; a new comment posts an ID matching no stored row, so the last test passes.
            if (jurado == null || model.JuradoID != jurado.JuradoID || JuradoComentarioGeneralRepository.Juradocomentarios.Any(x => x.JuradoComentarioGeneralID == model.JuradoComentarioGeneralID && x.JuradoID != jurado.JuradoID))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            if (ModelState.IsValid)
            {
                try
                {
                    // The applicant navigation property is cleared so that only
                    // InstitucionPostulanteID links the comment when it is handed to the
                    // repository.
                    model.InstitucionPostulante = null;
                    JuradoComentarioGeneralRepository.GuardarJuradoComentarioGeneral(model);
                }
                catch (Exception e)
                {
                    // The exception is written to the console and rethrown, so the request still
                    // fails with the original error.
                    Console.WriteLine(e);
                    throw;
                }
                // The award is looked up by the posted PremioID to get its TipoPremio.Siglas for
                // the redirect to the applicant list.
                var premio = PremioRepository.Premio.FirstOrDefault(x => x.PremioID == model.PremioID);
                return RedirectToAction("Index", "InstitucionPostulante",
                    new { siglas = premio.TipoPremio.Siglas, userID = User.Identity.GetUserId(), PremioID = model.PremioID });
            }
            // Invalid input redisplays the edit view with the posted model, so the form keeps the
            // entered values.
            return View("EditarJuradoComentario", model);
        }
    }
}
