/*
 * Lists, creates, edits and inactivates activity-state records through an injected
 * IEstadoActividadRepository, the only state the controller holds. Index filters and pages the
 * records. The create action renders the edit view with an empty entity, so both creating and
 * editing post back to the same POST action, which saves and redirects to Index. Result messages
 * travel through TempData so they survive that redirect.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;
using ProyectoCalidad.WebUI.Models;
using System.Data.OleDb;
using System.Data;
using PusherServer;
using System.Web.Configuration;
using Microsoft.AspNet.SignalR;
using Microsoft.Win32.SafeHandles;
using ProyectoCalidad.Models.Paging;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class EstadoActividadController : Controller
    {
        private IEstadoActividadRepository estadoActividadRepository;

        const int defaultPageSize = 10;
        public int PageSize = 4;

        public EstadoActividadController(IEstadoActividadRepository estadoActividadRepo)
        {
            this.estadoActividadRepository = estadoActividadRepo;
        }

        public ViewResult Index(int?page, string Busqueda)
        {
            
            // page arrives 1-based and becomes a 0-based index: page 3 gives 2, and a missing page
            // gives 0.
            int intPage = page.HasValue ? page.Value - 1 : 0;
            if (Busqueda != null && page == null)
                intPage = 0;
            ViewBag.CurrentFilter = Busqueda;


            string id = User.Identity.GetUserId();

            var Estado = this.estadoActividadRepository.EstadoActividad.OrderBy(a => a.Descripcion);
            if (!String.IsNullOrEmpty(Busqueda))
            {
                // Matching ignores case by upper-casing both sides. The filtered list is sorted by
                // description descending, unlike the ascending unfiltered list.
                Estado = Estado.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.Descripcion);
            }

            // The whole query runs before paging. With 10 per page, index 2 shows items 21 to 30.
            return View(Estado.ToList().ToPagedList(intPage, defaultPageSize));

        }

        public ViewResult EditarEstadoActividad(int estadoActividadID)
        {
            // An unknown ID yields null, which goes to the view unchanged.
            var estadoActividad = this.estadoActividadRepository.EstadoActividad.FirstOrDefault(p => p.EstadoActividadID == estadoActividadID);
            // Both dates are the current time as text, for display only.
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            
            return View(estadoActividad);
        }

        [HttpPost]
        public ActionResult EditarEstadoActividad(EstadoActividad estadoActividad)
        {
            if (ModelState.IsValid)
            {
                
                // Only a valid model reaches the repository. An invalid one is shown again with
                // the posted values and a failure message.
                estadoActividadRepository.GuardarEstadoActividad(estadoActividad);
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", estadoActividad.Descripcion);

                return RedirectToAction("Index");
            }
            else
            {
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                return View(estadoActividad);
            }

        }

        public ViewResult CrearEstadoActividad()
        {
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // The blank entity fills the shared edit form, which submits to the POST
            // EditarEstadoActividad action.
            return View("EditarEstadoActividad", new EstadoActividad());
        }

        public ActionResult InactivarEstadoActividad(int estadoActividadID)
        {
           

            // With only an int parameter, ModelState reflects just that value's binding.
            if (ModelState.IsValid)
            {
                
                estadoActividadRepository.InactivarEstadoActividad(estadoActividadID);
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", estadoActividadID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", estadoActividadID);
            }
            
            // Both branches redirect, and the TempData message outlasts the redirect.
            return RedirectToAction("Index"); 
        }





    }
}
