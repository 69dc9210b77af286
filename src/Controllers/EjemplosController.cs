/*
 * Serves the pages that list, create, edit and deactivate Ejemplo records, all read and written
 * through the injected IEjemplosRepository. The listing pages in memory after an optional
 * case-insensitive description search. The edit and create actions fill ViewBag with two
 * SelectLists, active criteria and active subcriteria, which the views bind by the property names
 * CriterioID and SubCriterioID. Successful posts save with the current user's id, put a status
 * text in TempData and redirect, either to Index or to the Guia controller's Index.
 */
using System.Linq;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using System.Collections.Generic;
using Microsoft.AspNet.Identity;
using System.Web.Routing;
using Microsoft.Ajax.Utilities;
using System;
using ProyectoCalidad.Models.Paging;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class EjemplosController : Controller
    {

        /// <summary>
        /// Set once by the constructor and read by every action.
        /// </summary>
        private IEjemplosRepository ejemplosRepository;

        private const int defaultPageSize = 10;
        public int PageSize = 4;

        public EjemplosController(IEjemplosRepository ejemplosRepo)
        {
            ejemplosRepository = ejemplosRepo;
        }

        //Paginacion con campo descripcion
        public ViewResult Index(int? page, string Busqueda)
        {
            // Si no viene page, asignar page a 1
            int pageIndex = page.HasValue ? page.Value - 1 : 0;

            // Si se cambia el criterio de búsqueda se asigna page a 1
            if (Busqueda != null && page == null)
                pageIndex = 0;

            // Guardar el criterio de búsqueda actual, para enviarlo nuevamente a la vista si se cambia de página
            ViewBag.CurrentFilter = Busqueda;

            var usuarioActual = User.Identity.GetUserId();
            // Default listing in Codigo order; a search below replaces this order.
            var ejemplos = from ejemplo in ejemplosRepository.Ejemplo
                           orderby ejemplo.Codigo
                           select ejemplo;

            // Upper-casing both sides makes the match case-insensitive, so "agua" matches "Agua
            // potable"; search results are then ordered by Descripcion descending instead of
            // Codigo.
            if (!String.IsNullOrEmpty(Busqueda))
            {
                ejemplos = (from ejemplo in ejemplos
                            where ejemplo.Descripcion.ToUpper().Contains(Busqueda.ToUpper())
                            orderby ejemplo.Descripcion descending
                            select ejemplo);
            }


            // The whole filtered list is loaded before paging; pageIndex is zero-based, so ?page=3
            // asks for the third block of defaultPageSize (10) rows.
            return View(ejemplos.ToList().ToPagedList(pageIndex, defaultPageSize));

        }



        /// <summary>
        /// Returns the _CreateEjemplo partial for one record; FirstOrDefault gives a null model
        /// when the id matches nothing.
        /// </summary>
        public ActionResult EditarEjemploPartial(int id)
        {
            Ejemplo ejemplo = ejemplosRepository.Ejemplo.FirstOrDefault(p => p.EjemploID == id);

            // Both dates show the current server time as text, not values stored on the record.
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            return PartialView("_CreateEjemplo",ejemplo);
        }



        /// <summary>
        /// Full-page editor for an existing record.
        /// </summary>
        public ViewResult EditarEjemplo(int ejemploID)
        {
            Ejemplo ejemplo = ejemplosRepository.Ejemplo.FirstOrDefault(p => p.EjemploID == ejemploID);

            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            // Dereferences the loaded record and its SubCriterio, so the id must exist and the
            // navigation must be available; its CriterioID preselects the parent dropdown.
            PoblarCriteriosDropDownList(ejemplo.SubCriterio.CriterioID);
            PoblarSubCriteriosDropDownList(ejemplo.SubCriterioID);
            return View(ejemplo);
        }

        [HttpPost]
        public ActionResult EditarEjemplo(Ejemplo ejemplo)
        {
            if (ModelState.IsValid)
            {
                // The parent criterion is found from the posted SubCriterioID so both dropdowns
                // can be preselected.
                int criterioID = this.ejemplosRepository.SubCriterios
                    .Where(s => s.SubCriterioID.Equals(ejemplo.SubCriterioID))
                    .FirstOrDefault()
                    .CriterioID;


                PoblarCriteriosDropDownList(criterioID);
                PoblarSubCriteriosDropDownList(ejemplo.SubCriterioID);

                ejemplosRepository.GuardarEjemplo(ejemplo, User.Identity.GetUserId());
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", ejemplo.Descripcion);
                return RedirectToAction("Index");                
            }
            else
            {
                // On invalid input the posted SubCriterioID may not exist, so a missing
                // subcriterion passes null and the criteria list is shown with no selection.
                SubCriterio subCriterio = this.ejemplosRepository.SubCriterios
                    .FirstOrDefault(s => s.SubCriterioID == ejemplo.SubCriterioID);
                PoblarCriteriosDropDownList(subCriterio != null ? (object)subCriterio.CriterioID : null);
                PoblarSubCriteriosDropDownList(ejemplo.SubCriterioID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Ejemplo");
                return View(ejemplo); 
                
            }
        }


        /// <summary>
        /// Reuses the EditarEjemplo view with a blank record and no preselected criterion or
        /// subcriterion.
        /// </summary>
        public ViewResult CrearEjemplo()
        {
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            PoblarCriteriosDropDownList();
            PoblarSubCriteriosDropDownList();

            return View("EditarEjemplo", new Ejemplo());
      
        }

        /// <summary>
        /// An optional id preselects the subcriterion; new records start active (Estado true).
        /// </summary>
        public ActionResult NuevoEjemplo(int? id)
        {

            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            Ejemplo e = new Ejemplo();
            if (id.HasValue)
                e.SubCriterioID = id.Value;

            e.Estado = true;

            return PartialView("_CreateEjemplo", e);
        }


        [HttpPost]
        public ActionResult NuevoEjemplo(Ejemplo ejemplo)
        {

            if (ModelState.IsValid)
            {

                ejemplosRepository.GuardarEjemplo(ejemplo, User.Identity.GetUserId());

                // Single requires exactly one match for the subcriterion and then for its
                // criterion; they supply the route values for the redirect.
                SubCriterio sc = ejemplosRepository.SubCriterios
                    .Where(s => s.SubCriterioID.Equals(ejemplo.SubCriterioID))
                    .Single();

                Criterio crit = ejemplosRepository.Criterios
                    .Where(c => c.CriterioID == sc.CriterioID)
                    .Single();

                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", ejemplo.Descripcion);

                // Returns to the Guia Index, passing the guide, criterion and subcriterion ids.
                return RedirectToAction("Index", "Guia", new RouteValueDictionary(
                    new
                    {
                        id = crit.GuiaID,
                        criterioid = crit.CriterioID,
                        subcriterioid = ejemplo.SubCriterioID
                    }));
            }
            else
            {
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Ejemplo");
                // Re-renders the same partial with the posted values so the user can correct them.
                return PartialView("_CreateEjemplo", ejemplo);
            }
        }


        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult InactivarEjemplo(int ejemploID)
        {
            // ModelState here only reflects binding of ejemploID; either way the action redirects
            // to Index with a status message.
            if (ModelState.IsValid)
            {
                ejemplosRepository.InactivarEjemplo(ejemploID, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", ejemploID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", ejemploID);
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Same deactivation as InactivarEjemplo; only the redirect target differs, which is the
        /// Guia Index without route values.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult InactivarEjemploGuia(int ejemploID)
        {
            if (ModelState.IsValid)
            {
                ejemplosRepository.InactivarEjemplo(ejemploID, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", ejemploID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", ejemploID);
            }

            return RedirectToAction("Index","Guia");
        }

        /// <summary>
        /// Lists active subcriteria sorted by Descripcion; the optional argument is the
        /// SelectList's selected value, and the ViewBag key matches the model property so the
        /// view's dropdown binds to it.
        /// </summary>
        private void PoblarSubCriteriosDropDownList(object subCriterioSeleccionado = null)
        {
            var subCriteriosQuery = from e in ejemplosRepository.SubCriterios
                                    where e.Estado.Equals(true)
                                    orderby e.Descripcion
                                    select e;

            ViewBag.SubCriterioID = new SelectList(subCriteriosQuery, "SubCriterioID", "Descripcion", subCriterioSeleccionado);
        }

        /// <summary>
        /// Same pattern for active criteria, stored under ViewBag.CriterioID.
        /// </summary>
        private void PoblarCriteriosDropDownList(object criterioSeleccionado = null)
        {
            var criteriosQuery = from e in ejemplosRepository.Criterios
                                 where e.Estado.Equals(true)
                                 orderby e.Descripcion
                                 select e;

            ViewBag.CriterioID = new SelectList(criteriosQuery, "CriterioID", "Descripcion", criterioSeleccionado);


        }



        /// <summary>
        /// Builds the subcriterion list for a single criterion, active entries only and without
        /// sorting or a selected value, and renders it through the MostrarSubCriterios partial.
        /// </summary>
        public ActionResult GetSubCriterios(int criterioid)
        {
            var subCriteriosQuery = from e in ejemplosRepository.SubCriterios
                                    where e.Estado.Equals(true) && e.CriterioID.Equals(criterioid)
                                    select e;

             // Materialized so the SelectList enumerates an in-memory list.
             List<SubCriterio>subCriteriolist=subCriteriosQuery.ToList();

            ViewBag.SubCriterioID = new SelectList(subCriteriolist, "SubCriterioID", "Descripcion");

            return PartialView("MostrarSubCriterios");
        }


    }
}
