/*
 * Lists Galardonado records through an injected repository, either all of them or filtered by
 * premio, organismo or version, and handles creating and editing them through one shared form.
 * Create and edit both render the EditarGalardonado view, and the POST action saves both. The POST
 * converts the view model to the domain entity with CopyPropierties and waits on the repository's
 * save task. On success it puts a "green" message in TempData and redirects to Index. If
 * validation fails or the save returns false, it sets a "red" message and shows the form again.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Utilities;
using ProyectoCalidad.WebUI.Models;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class GalardonadoController : Controller
    {
        /// <summary>
        /// Set once by the constructor and used by every action.
        /// </summary>
        private readonly IGalardonRepository GalardonadoRepository;

        public GalardonadoController(IGalardonRepository galardonRepository)
        {
            GalardonadoRepository = galardonRepository;
        }

        public ActionResult Index()
        {            
            return View(GalardonadoRepository.GetAll);
        }

        public ActionResult IndexByPremio(int? premioId)
        {           
            return View(GalardonadoRepository.GetAllByPremioId(premioId));
        }

        public ActionResult IndexByOrganismo(int? organismoId)
        {
            return View(GalardonadoRepository.GetAllByOrganismoId(organismoId));
        }

        public ActionResult IndexByVersion(string version)
        {
            return View(GalardonadoRepository.GetAllByVersion(version));
        }        

        public ActionResult CrearGalardonado()
        {
            // Create uses the edit view with an empty model, so new and existing records are both
            // saved by the POST EditarGalardonado.
            return View("EditarGalardonado", new GalardonadoModel());
        }

        public ActionResult EditarGalardonado(int? id)
        {
            var galardonado = CopyPropierties.Convert<Domain.Entities.Galardonado, GalardonadoModel>(GalardonadoRepository.GetById(id));
            return View(galardonado);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditarGalardonado(GalardonadoModel model)
        {
            if (ModelState.IsValid)
            {
                var galardonado = CopyPropierties.Convert<GalardonadoModel, Domain.Entities.Galardonado>(model);

                // Reading .Result blocks the request until the save task finishes, and a false
                // result falls through to the error message below.
                if (GalardonadoRepository.GuardarAsync(galardonado).Result)
                {
                    EnviarMensaje.Enviar(TempData, "green", 1);
                    return RedirectToAction("Index");
                }
            }

            // Reached both on failed validation and on a failed save, and the submitted model is
            // shown again so the user keeps their input.
            EnviarMensaje.Enviar(TempData, "red", 11);

            return View(model);
        }
    }
}
