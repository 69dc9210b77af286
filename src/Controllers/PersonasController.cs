/*
 * Lists, edits, creates and inactivates Personas through an injected IPersonasRepository. Index
 * filters and pages the list. The GET edit and create actions fill ViewBag with timestamps and
 * drop-down options, then render the shared EditarPersona view, whose form posts back to the POST
 * action. Writes report their outcome in TempData and redirect to Index.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Models.Paging;
using Microsoft.AspNet.Identity;


namespace ProyectoCalidad.WebUI.Controllers
{
    public class PersonasController : Controller
    {
        private IPersonasRepository personasRepository;
        /// <summary>
        /// Rows per page passed to the pager in Index.
        /// </summary>
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        public PersonasController(IPersonasRepository personaRepo)
        {
            this.personasRepository = personaRepo;
        }

        public ViewResult Index(int? page, string Busqueda)
        {
            // Converts the one-based page from the query string to a zero-based index: page 3
            // gives 2, and no page gives 0.
            int currentPageIndex = page.HasValue ? page.Value - 1 : 0;

            if (Busqueda != null && page == null) { currentPageIndex = 0;  }
            ViewBag.CurrentFilter = Busqueda;
            var userId = User.Identity.GetUserId();
            IOrderedQueryable<Personas> personas = personasRepository.Personas
                .OrderBy(a => a.Nombre);
            if (!String.IsNullOrEmpty(Busqueda))
            {
                // Case-insensitive substring match made by upper-casing both sides, so "ana"
                // matches "MARIANA". Matching rows are then ordered by Nombre descending rather
                // than ascending.
                personas = personas.Where(a => a.Nombre.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.Nombre);
            }
            // ToList loads every matching row, so paging happens in memory over the full result.
            return View( personas.ToList().ToPagedList( currentPageIndex, defaultPageSize));
        }

        public ViewResult EditarPersona(int personaID)
        {
            // FirstOrDefault yields null when no row has this ID, and reading RoleID below then
            // throws, so the ID must exist.
            Personas persona = personasRepository.Personas
                .Where(p => p.PersonaID == personaID).FirstOrDefault();
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            PoblarRoleDropDownList(persona.RoleID);

            return View(persona);
        }

        [HttpPost]
        public ActionResult EditarPersona(Personas personas)
        {
            if (ModelState.IsValid)
            {
                PoblarRoleDropDownList(personas.RoleID);
                personasRepository.GuardarPersona(personas);

                // TempData outlives the redirect, so Index can show this message.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", personas.Nombre);
                return RedirectToAction("Index");
            }
            else
            {
                // there is something wrong with the data values
                PoblarRoleDropDownList(personas.RoleID);

                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar la persona");
                return View(personas);
            }
        }

        public ViewResult CrearPersona()
        {
            PoblarGuiasDropDownList();
            PoblarRoleDropDownList();


            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // Reuses the edit view with an empty entity, so creating and editing share one form
            // and one POST action.
            return View("EditarPersona", new Personas());
        }

        public ActionResult InactivarPersona(int personaID)
        {
            if (ModelState.IsValid)
            {
                personasRepository.InactivarPersona(personaID);
                TempData["message"] = string.Format("La Persona {0} ha sido actualizada correctamente", personaID);
            }
            else
            {
                TempData["message"] = string.Format("La Persona {0} no ha podido ser actualizada", personaID);
            }

            return RedirectToAction("Index");
        }

        private void PoblarRoleDropDownList(object roleSeleccionado = null)
        {
            // Options use Id as value and Name as text, sorted by name. The item whose value
            // equals roleSeleccionado is preselected, and none is when it is null.
            ViewBag.RoleID = new SelectList(personasRepository.Roles.OrderBy(r => r.Name), "Id", "Name", roleSeleccionado);
        }

        private void PoblarGuiasDropDownList(object premioSeleccionado = null)
        {

            IOrderedQueryable<Guia> query = personasRepository.Guia.Where(e => e.Estado == true)
                .OrderBy(e => e.Descripcion);

            ViewBag.GuiaID = new SelectList(query, "GuiaID", "Descripcion", premioSeleccionado);
        }
    }
}
