/*
 * Lists, creates, edits and deactivates sub-criteria through an injected repository, which also
 * supplies the criteria they belong to. Full-page actions render the EditarSubCriterio view with a
 * drop-down of active criteria. NuevoSubCriterio and EditarSubCriterioPartial return the
 * _CreateSubCriterio partial instead. Successful saves and deactivations report their outcome
 * through TempData["message"] and redirect either to this controller's index or to the Guia index.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.EntityFramework;
using ProyectoCalidad.Models.Paging;
using ProyectoCalidad.WebUI.Controllers;
using System.Web.Routing;
using static ProyectoCalidad.Domain.Entities.Guia;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class SubCriteriosController : Controller
    {
        private ISubCriterioRepository subcriteriosRepository;



        /// <summary>
        /// Page size used by Index, so each page of results holds 10 sub-criteria.
        /// </summary>
        const int defaultPageSize = 10;


        public int PageSize = 4;


        public SubCriteriosController(ISubCriterioRepository subcriteriosRepo)
        {
            this.subcriteriosRepository = subcriteriosRepo;
        }

        // GET: Subcriterios

        public ViewResult Index(int? page, string Busqueda)

        {
            // Converts the one-based page from the request into a zero-based index, so page 3
            // becomes 2 and a missing page becomes 0. Any search term, even an empty string,
            // restarts at the first page.
            int pageNumber = page.HasValue ? (page.Value) - 1 : 0;
            if (Busqueda != null)
            {
                pageNumber = 0;
            }


            ViewBag.CurrentFilter = Busqueda;


            // Sub-criteria are ordered by Codigo unless a search term is given.
            var subCriterios = subcriteriosRepository.SubCriterios.OrderBy(a => a.Codigo);


            // The search ignores case by upper-casing both sides, so "cal" matches a Descripcion
            // containing "Calidad". Any matches are then ordered by descending Descripcion instead
            // of by Codigo.
            if (!string.IsNullOrEmpty(Busqueda))
            {
                subCriterios = subCriterios.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper()))
                                    .OrderByDescending(a => a.Descripcion);
            }


            // The whole filtered list is loaded before paging, then the zero-based page index and
            // the page size select one page.
            return View(subCriterios.ToList().ToPagedList(pageNumber, defaultPageSize));


        }



        /// <summary>
        /// Returns the sub-criterion with the given id in the shared _CreateSubCriterio partial;
        /// FirstOrDefault yields null when no id matches.
        /// </summary>
        public ActionResult EditarSubCriterioPartial(int id)
        {
            SubCriterio subCriterio = subcriteriosRepository.SubCriterios
              .FirstOrDefault(p => p.SubCriterioID == id);

            // Both date entries get the current time as a string, and neither is read from the
            // entity.
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();


            return PartialView("_CreateSubCriterio", subCriterio);
        }

        public ViewResult EditarSubCriterio(int subcriterioID)
        {
            SubCriterio subcriterio = subcriteriosRepository.SubCriterios
             .FirstOrDefault(p => p.SubCriterioID == subcriterioID);



            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            // Fills the criteria drop-down with the sub-criterion's current CriterioID
            // preselected.
            PoblarCriteriosDropDownList(subcriterio.CriterioID);
            return View(subcriterio);
        }
        /// <summary>
        /// Action names are matched without regard to case, so this POST pairs with the GET
        /// EditarSubCriterio.
        /// </summary>
        [HttpPost]
        public ActionResult EditarsubCriterio(SubCriterio subcriterio)
        {
            if (ModelState.IsValid)
            {
                PoblarCriteriosDropDownList(subcriterio.CriterioID);
                subcriteriosRepository.GuardarSubCriterio(subcriterio);
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", subcriterio.Descripcion);
                return RedirectToAction("Index");
            }
            else
            {
                // On invalid input the drop-down is rebuilt, because the re-rendered
                // EditarSubCriterio view needs it and ViewBag does not carry over between
                // requests.
                PoblarCriteriosDropDownList(subcriterio.CriterioID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el SubCriterio");
                return View("EditarSubCriterio", subcriterio);
            }
        }

        public ViewResult CrearSubCriterio()
        {

            PoblarCriteriosDropDownList();

            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            // Creation reuses the edit view with an empty entity, so one view serves both creating
            // and editing.
            return View("EditarSubCriterio", new SubCriterio());
        }


        public ActionResult NuevoSubCriterio(int? id)
        {


            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();


            var model = new SubCriterio();

            // When a criterion id is given, the new sub-criterion is tied to that criterion; new
            // sub-criteria always start active.
            if (id.HasValue)
            {
                model.CriterioID = id.Value;
            }
           
            model.Estado = true;
            return PartialView("_CreateSubCriterio", model);
        }
        [HttpPost]
        public ActionResult NuevoSubCriterio(SubCriterio subcriterio)
        {
            // Luego de que se cargan los valores entregados por el usuario, se verifica 
            //que estos valores sean correctos; de ser así entonces, se almacena en la 
            //base de datos y se redirige a la página de la guía correspondiente.
            if (ModelState.IsValid)
            {
                subcriteriosRepository.GuardarSubCriterio(subcriterio);

                // Single requires exactly one criterion with the saved CriterioID and throws
                // otherwise. Its GuiaID is needed to return to the right guide page.
                var criterio = subcriteriosRepository.Criterios.Where(c => c.CriterioID == subcriterio.CriterioID).Single();


                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", subcriterio.Descripcion);
                // The route values carry the guide id plus the criterion and sub-criterion ids,
                // with SubCriterioID read after the save.
                return RedirectToAction("Index", "Guia", new RouteValueDictionary(new {id = criterio.GuiaID, criterioID= criterio.CriterioID, subcriterioID= subcriterio.SubCriterioID}));
            }



            // Si la información entregada por el usuario es incorrecta entonces, se redirige la 
            //interacción a la página donde se solicita la información al usuario.
            else
            {

                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el SubCriterio");
                // Invalid input re-renders the partial with the posted values so the user can
                // correct them.
                return PartialView("_CreateSubCriterio", subcriterio);
            }
        }

        /// <summary>
        /// Deactivation is handed to the repository by id, and the message reports that id, for
        /// example "El Estado 7 ha sido actualizada correctamente".
        /// </summary>
        public ActionResult InactivarSubCriterio(int id)
        {
            if (ModelState.IsValid)
            {
                subcriteriosRepository.InactivarSubCriterio(id);

                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);

            }



            else
            {

                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);

            }


            return RedirectToAction("Index");
        }

        /// <summary>
        /// Performs the same deactivation as InactivarSubCriterio, but returns to the Guia index
        /// without route values.
        /// </summary>
        public ActionResult InactivarSubCriterioGuia(int id)
        {
            if (ModelState.IsValid)
            {
                subcriteriosRepository.InactivarSubCriterio(id);

                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);

            }



            else
            {

                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);

            }


            return RedirectToAction("Index", "Guia");
        }

        /// <summary>
        /// Offers only criteria whose Estado is true, ordered by Descripcion. The SelectList uses
        /// CriterioID as the value and Descripcion as the text. It is stored under
        /// ViewBag.CriterioID, the same name as the entity's property.
        /// </summary>
        private void PoblarCriteriosDropDownList(object criterioSeleccionado = null)
        {

            var criteriosQry = subcriteriosRepository.Criterios.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.CriterioID = new SelectList(criteriosQry, "CriterioID", "Descripcion", criterioSeleccionado);

        }


    }
}
