/*
 * Lists, creates, edits and deactivates Criterio records, reading and writing them only through
 * the repository passed to the constructor. Index filters and pages the list. The GET actions
 * build or load a Criterio, put the current time in ViewBag as creation and modification dates,
 * and render either the EditarCriterio view or the _CreateCriterio partial. The POST actions pass
 * the bound Criterio or id to the repository together with the signed-in user's id, and report the
 * outcome to the next request through TempData["message"]. Every action that renders the
 * EditarCriterio view first fills ViewBag.GuiaID with the guide list through
 * PoblarGuiasDropDownList.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using System;
using System.Linq;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class CriteriosController : Controller
    {
        private ICriteriosRepository criteriosRepository;
        private const int defaultPageSize = 10;

        public int PageSize = 4;

        public CriteriosController(ICriteriosRepository criteriosRepo)
        {
            this.criteriosRepository = criteriosRepo;
        }

        public ViewResult Index(int? page, string Busqueda)
        {
            // The incoming page number counts from 1 and is shifted down by one for ToPagedList.
            // For example, page=3 gives pagina 2, and a missing page gives 0.
            var pagina = page.HasValue ? page.Value - 1 : 0;
            if (Busqueda != null && page == null) {
                pagina = 0;
            }
            ViewBag.CurrentFilter = Busqueda;
            var userId = User.Identity.GetUserId();
            var criterios = criteriosRepository.Criterios.OrderBy(a => a.Codigo);
            if (!string.IsNullOrEmpty(Busqueda))
            {
                // Upper-casing both sides makes the match case-insensitive, so "cal" matches
                // "Calidad". A search also replaces the Codigo ordering with descending
                // Descripcion.
                criterios = criterios.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a=>a.Descripcion);
            }
            // ToList loads every matching row before paging, and each page holds defaultPageSize
            // (10) items.
            return View(criterios.ToList().ToPagedList(pagina, defaultPageSize));
        }

        public ViewResult EditarCriterio(int criterioID)
        {
            var current = criteriosRepository.Criterios.FirstOrDefault(p => p.CriterioID == criterioID);
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // Preselects the criterion's current guide in the dropdown.
            PoblarGuiasDropDownList(current.GuiaID);
            return View(current);
        }

        public ActionResult EditarCriterioPartial(int id)
        {
            var current = criteriosRepository.Criterios.FirstOrDefault(p => p.CriterioID == id);
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            return PartialView("_CreateCriterio", current);
        }


        [HttpPost]
        public ActionResult EditarCriterio(Criterio criterio)
        {
            if (ModelState.IsValid)
            {
                PoblarGuiasDropDownList(criterio.GuiaID);
                // The signed-in user's id goes to the repository along with the criterion.
                criteriosRepository.GuardarCriterio(criterio, User.Identity.GetUserId());
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", criterio.Descripcion);
                return RedirectToAction("Index");
            }
            else
            {
                // The dropdown is rebuilt because the same view is shown again with the submitted
                // values.
                PoblarGuiasDropDownList(criterio.GuiaID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(criterio);
            }
        }

        public ViewResult CrearCriterio(int? id)
        {
            PoblarGuiasDropDownList();
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            var c = new Criterio();
            // The optional id preassigns the guide. For example, id=5 gives a new criterion with
            // GuiaID 5, and no id leaves GuiaID at its default.
            if (id !=null)
            {
                c.GuiaID = Convert.ToInt32(id);
            }
            // New criteria start active.
            c.Estado = true;
            return View("EditarCriterio", c);            
        }

        public ActionResult NuevoCriterio(int? id)
        {
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            var c = new Criterio();
            if (id != null)
            {
                c.GuiaID = Convert.ToInt32(id);
            }
            c.Estado = true;
            return PartialView("_CreateCriterio", c);
        }

        [HttpPost]
        public ActionResult NuevoCriterio(Criterio criterio)
        {
            if (ModelState.IsValid)
            {
                criteriosRepository.GuardarCriterio(criterio, User.Identity.GetUserId());
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", criterio.Descripcion);
                // Returns to the guide page, passing the guide id and the criterion id as route
                // values.
                return RedirectToAction("Index","Guia",new { id=criterio.GuiaID , criterioId = criterio.CriterioID});
            }
            else
            {
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                // On invalid input the partial is returned with the submitted model so the form
                // can be shown again.
                return PartialView("_CreateCriterio", criterio);
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult InactivarCriterio(int id)
        {
            if (ModelState.IsValid)
            {
                
                // Deactivation is delegated to the repository with the acting user's id.
                criteriosRepository.InactivarCriterio(id, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);
            }

            return RedirectToAction("Index");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult InactivarCriterioGuia(int id)
        {
            if (ModelState.IsValid)
            {

                criteriosRepository.InactivarCriterio(id, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);
            }

            // Does the same as InactivarCriterio but redirects to the Guia index instead.
            return RedirectToAction("Index", "Guia");
        }


        /// <summary>
        /// Lists only active guides, ordered by Descripcion, with GuiaID as the value and
        /// Descripcion as the text. guiaSeleccionado marks the preselected guide, and when it is
        /// null no guide is preselected.
        /// </summary>
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            var guiasQuery = from e in criteriosRepository.Guias
                             where e.Estado == true
                             orderby e.Descripcion
                             select e;
            ViewBag.GuiaID = new SelectList(guiasQuery, "GuiaID", "Descripcion", guiaSeleccionado);;
        }
    }
}
