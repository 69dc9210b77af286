/*
 * Serves guides together with their criteria, subcriteria and examples, through one injected
 * repository. Index filters guides by a case-insensitive search on their description and pages the
 * result. Depending on which ids arrive, it also loads one guide's criteria, one criterion's
 * subcriteria or one subcriterion's examples into a GuiaIndexData view model. Each selected id is
 * stored in ViewBag. Create and edit share the EditarGuia view, and its POST saves through the
 * repository and disposes it. Both the edit POST and InactivarGuia report their outcome in
 * TempData["message"].
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using ProyectoCalidad.WebUI.Models;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    // CONTROLADOR PARA LAS OPERACIONES RELACIONADAS CON LAS GUIAS
    public class GuiaController : Controller
    {
        private IGuiaRepository guiaRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        public GuiaController(IGuiaRepository guiaRepo)
        {
            guiaRepository = guiaRepo;
        }

        public ActionResult Index(int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda)
        {
            // The page number in the query is 1-based and is converted to the 0-based index used
            // for paging. For example, page=3 gives index 2, and no page gives 0.
            int pageIndex = page.HasValue ? page.Value - 1 : 0;
           
            if (Busqueda != null && page == null)
            {
                pageIndex = 0;
            }
          
            // Stores the search text for the view, including when it is null.
            ViewBag.CurrentFilter = Busqueda;
          
            var guias = guiaRepository.Guias.OrderBy(a => a.Descripcion);

            if (!string.IsNullOrEmpty(Busqueda))
            {
                // Both sides are upper-cased so the match ignores case. The filtered list is then
                // sorted by description in descending order, while the unfiltered list stays
                // ascending.
                guias = guias.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.Descripcion);
            }
            // Guia is built by loading every matching guide with ToList and then taking a page of
            // 10 rows. Guias is the full, unfiltered list, with criteria eagerly included.
            GuiaIndexData viewModel = new GuiaIndexData
            {
                Guia = guias.ToList().ToPagedList(pageIndex, defaultPageSize),                
                Guias = guiaRepository.Guias.Include(i => i.Criterios.Select(c => c.Guia)).OrderBy(i => i.Descripcion)
            };

            if (id != null)
            {
                ViewBag.GuiaID = id.Value;
                // Single throws if no guide has this id.
                viewModel.Criterios = viewModel.Guias.Where(i => i.GuiaID == id.Value).Single().Criterios;
            }

            if (criterioId != null)
            {
                // Keeps only subcriteria of the requested criterion that also have a matching row
                // in Criterios, and returns the subcriterion side of each pair.
                var subcriterios = guiaRepository.SubCriterios.Join(guiaRepository.Criterios, a => a.CriterioID, b => b.CriterioID, (a, b) => new { a, b }).Where(h => h.a.CriterioID == criterioId).Select(h => h.a);
                ViewBag.CriterioID = criterioId.Value;
                viewModel.SubCriterios = subcriterios;
            }

            if (subcriterioId != null)
            {
                // Same pattern one level down: examples of the requested subcriterion that have a
                // matching subcriterion row.
                var ejemplo = guiaRepository.Ejemplos.Join(guiaRepository.SubCriterios, a => a.SubCriterioID, b => b.SubCriterioID, (a, b) => new { a, b }).Where(h => h.a.SubCriterioID == subcriterioId).Select(h => h.a);
                ViewBag.SubCriterioID = subcriterioId.Value;
                viewModel.Ejemplos = ejemplo;
            }

            return View(viewModel);
        }

        public ViewResult EditarGuia(int id)
        {
            // FirstOrDefault returns null for an unknown id, and the view then receives null.
            var guia = guiaRepository.Guias.FirstOrDefault(p => p.GuiaID == id);
            // Both dates are filled with the current server time as text and are not read from the
            // guide.
            ViewBag.FechaCreada = System.DateTime.Now.ToString();
            ViewBag.FechaModificada = System.DateTime.Now.ToString();

            return View(guia);
        }

        [HttpPost]
        public ActionResult EditarGuia(Guia guia)
        {
            if (ModelState.IsValid)
            {
                guiaRepository.GuardarGuia(guia);
                // The repository is disposed right after saving, and the action only redirects
                // afterwards.
                guiaRepository.Dispose();
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guia.Descripcion);
                return RedirectToAction("Index");
            }
            else
            {
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar la Guia");
                return View(guia);
            }
        }

        public ViewResult CrearGuia()
        {
            ViewBag.FechaCreada = System.DateTime.Now.ToString();
            ViewBag.FechaModificada = System.DateTime.Now.ToString();
            // Uses the edit view with a blank Guia, so the POST EditarGuia saves new guides as
            // well as existing ones.
            return View("EditarGuia", new Guia());
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult InactivarGuia(int id)
        {
            if (ModelState.IsValid)
            {
                guiaRepository.InactivarGuia(id);
                // The message shows the numeric id, not the guide's description.
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);
            }
            return RedirectToAction("Index");
        }
    }
}
