/*
 * Lists, edits, creates and inactivates PostulantesAgenda rows, which carry an AgendaID and a
 * PostulanteID, through an injected IPostulanteAgendaRepository. Index searches by the ID's text
 * and pages the list. The GET edit and create actions fill ViewBag with timestamps plus agenda and
 * postulante drop-downs, then render the shared EditarPostulanteAgenda view, whose form posts to
 * the POST action. Writes report their outcome in TempData and redirect to Index.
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
    public class PostulanteAgendaController : Controller
    {
        private IPostulanteAgendaRepository postulanteAgendaRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        public PostulanteAgendaController(IPostulanteAgendaRepository postulanteAgendaRepo)
        {
            this.postulanteAgendaRepository = postulanteAgendaRepo;
        }

        public ViewResult Index(int? page, string Busqueda)
        {
            // Turns the one-based page parameter into the zero-based index the pager receives:
            // page 2 gives 1, and no page gives 0.
            int currentPageIndex = page.HasValue ? page.Value - 1 : 0;

            if (Busqueda != null && page == null) { currentPageIndex = 0;  }
            ViewBag.CurrentFilter = Busqueda;
            var userId = User.Identity.GetUserId();
            IOrderedQueryable<PostulantesAgenda> postulanteAgendas = postulanteAgendaRepository.PostulantesAgenda
                .OrderBy(a => a.PostulanteAgendaID);
            if (!String.IsNullOrEmpty(Busqueda))
            {
                // The numeric ID is matched as text, so searching "12" keeps IDs 12, 112 and 120.
                // Matches are then ordered by ID descending instead of ascending.
                postulanteAgendas = postulanteAgendas.Where(a => a.PostulanteAgendaID.ToString().ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.PostulanteAgendaID);
            }
            // ToList loads all matching rows before paging, so paging runs in memory.
            return View( postulanteAgendas.ToList().ToPagedList( currentPageIndex, defaultPageSize));
        }

        public ViewResult EditarPostulanteAgenda(int postulanteAgendaID)
        {
            // FirstOrDefault gives null for an unknown ID, and reading AgendaID below would then
            // throw, so the ID must exist.
            PostulantesAgenda postulanteAgendas = postulanteAgendaRepository.PostulantesAgenda
                .Where(p => p.PostulanteAgendaID == postulanteAgendaID).FirstOrDefault();
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            PoblarAgendaDropDownList(postulanteAgendas.AgendaID);
            PoblarPostulantesDropDownList(postulanteAgendas.PostulanteID);

            return View(postulanteAgendas);
        }

        [HttpPost]
        public ActionResult EditarPostulanteAgenda(PostulantesAgenda postulanteAgenda)
        {
            if (ModelState.IsValid)
            {
                PoblarAgendaDropDownList(postulanteAgenda.AgendaID);
                PoblarPostulantesDropDownList(postulanteAgenda.PostulanteID);
                postulanteAgendaRepository.GuardarPostulantesAgenda(postulanteAgenda);

                // TempData survives the redirect, letting Index display this message.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", postulanteAgenda.PostulanteAgendaID);
                return RedirectToAction("Index");
            }
            else
            {
                // there is something wrong with the data values
                PoblarAgendaDropDownList(postulanteAgenda.AgendaID);
                PoblarPostulantesDropDownList(postulanteAgenda.PostulanteID);

                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el postulante Agenda");
                return View(postulanteAgenda);
            }
        }

        public ViewResult CrearPostulanteAgenda()
        {
            PoblarAgendaDropDownList();
            PoblarPostulantesDropDownList();


            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // Renders the edit view with a blank entity, so creation and editing share one form
            // and one POST action.
            return View("EditarPostulanteAgenda", new PostulantesAgenda());
        }

        public ActionResult InactivarPostulanteAgenda(int postulanteagendaID)
        {
            if (ModelState.IsValid)
            {
                postulanteAgendaRepository.InactivarPostulantesAgenda(postulanteagendaID);
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", postulanteagendaID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", postulanteagendaID);
            }

            return RedirectToAction("Index");
        }

        private void PoblarAgendaDropDownList(object agendaSeleccionado = null)
        {

            // Only agendas whose Estado is true are offered, sorted by Descripcion, with AgendaID
            // as the value and Descripcion as the text.
            IOrderedQueryable<Agendas> query = postulanteAgendaRepository.Agendas.Where(e => e.Estado == true)
                .OrderBy(e => e.Descripcion);

            ViewBag.AgendaID = new SelectList(query, "AgendaID", "Descripcion", agendaSeleccionado);
        }

        private void PoblarPostulantesDropDownList(object postulanteSeleccionado = null)
        {

            // Unlike agendas, every postulante is offered with no Estado filter, ordered by
            // InstitucionPostulanteID and shown by InstitucionNombre.
            IOrderedQueryable<InstitucionPostulante> query = postulanteAgendaRepository.Postulantes
                .OrderBy(e => e.InstitucionPostulanteID);

            // Stored under the key PostulantesID. The selected item is the one whose
            // InstitucionPostulanteID equals postulanteSeleccionado.
            ViewBag.PostulantesID = new SelectList(query, "InstitucionPostulanteID", "InstitucionNombre", postulanteSeleccionado);
        }
    }
}
