/*
 * Serves a calendar of Agendas records for one PremioID and a paged list and form over the same
 * records. GetEvents maps active rows into CalendarViewModel objects for the client. The drag,
 * drop, dialog-save, edit and delete JSON actions turn those objects back into Agendas rows. Each
 * of these saves through GuardarAgenda with the current Identity user id. Deletion from the
 * calendar is soft: entries get IsActive = false, which GetEvents then hides. Dates arrive either
 * as Unix millisecond timestamps (FromUnixTime) or as a date plus a time string joined under the
 * es-DO culture (convertirFecha).
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using ProyectoCalidad.WebUI.Models;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security.AntiXss;
using System.Web.UI.WebControls;
using System.Globalization;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class AgendaController : Controller
    {


        /// <summary>
        /// Repositories are supplied through the constructor; each action reads and saves only
        /// through them.
        /// </summary>
        private IAgendasRepository agendasRepository;
        private ICalendarioRepository calendarioRepository;
        private IEventoCategoriaRepository eventoCategoriaRepository;

        /// <summary>
        /// Rows per page passed to ToPagedList in Index.
        /// </summary>
        private const int defaultPageSize = 10;
        public int PageSize = 4;




        public AgendaController(IAgendasRepository agendasRepo, 
            ICalendarioRepository calendarioRepo,
            IEventoCategoriaRepository eventoCategoriaRepo)
        {
            
            this.agendasRepository = agendasRepo;
            this.calendarioRepository = calendarioRepo;
            this.eventoCategoriaRepository = eventoCategoriaRepo;
        }

        // Obtiene la lista para verla en al calendario agregandote los Eventos
        public JsonResult GetEvents(int premioID)
        {
            // Only active entries of the requested PremioID reach the calendar, so soft-deleted
            // rows stay hidden.
            var list = agendasRepository.Agendas.Where(x => x.IsActive == true && x.PremioID == premioID).ToList();

            var events = new List<CalendarViewModel>();
            foreach (var item in list)
            {
                var evento = new CalendarViewModel();
                evento.AgendaId = item.AgendaID;
                evento.description = item.Descripcion;
                evento.className = item.ClassName;
                evento.start = item.FechaHoraInicio;
                evento.end = item.FechaHoraFinal;
                evento.title = item.Actividad;
                evento.PremioID = item.PremioID;

                events.Add(evento);
            }
            
            JsonResult result = new JsonResult();
            result.Data = events;
            // MVC's JsonResult rejects GET requests unless AllowGet is set, so this line lets the
            // feed be fetched with GET.
            result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;

            return result;
        }


        // Guarda un evento cuando se mueve de lugar que sie env el calendario
            [HttpPost]
        public JsonResult SaveEventOnDrag([Bind(Include = "title, className, start, end, AgendaId, description, PremioID")] CalendarViewModel model)
        {
            // The stored entry is loaded first, so fields outside the bound set, such as
            // Descripcion and IsActive, keep their saved values.
            Agendas agenda = agendasRepository.GetAgendaById(model.AgendaId);
                       
            // When validation fails nothing is saved, but the submitted model is still echoed back
            // below.
            if (ModelState.IsValid)
            {
                agenda.AgendaID = model.AgendaId;
                agenda.Actividad = model.title;
                agenda.ClassName = model.className;
                agenda.FechaHoraInicio = model.start;
                agenda.FechaHoraFinal = model.end;
                agenda.PremioID = model.PremioID;




                agendasRepository.GuardarAgenda(agenda, User.Identity.GetUserId());

                
            }

            JsonResult result = new JsonResult();
            // The response wraps the submitted model under data, whether or not a save happened.
            result.Data = new
            {
                data = model
            };
            return result;
        }

        /// <summary>
        /// Metodo que permite guardar o crear un nuevo item en el calendario 
        /// </summary>
            /// <param name="model">Evento del calendario</param>

            [HttpPost]
        public JsonResult SaveEventOnDrop([Bind(Include = "title, className, dateUnix, PremioID")] CalendarViewModel model)
        {
            // dateUnix counts milliseconds since the Unix epoch; for example 86400000 gives
            // midnight UTC one day after the epoch.
            var fecha = FromUnixTime(model.dateUnix);
            Agendas agenda = new Agendas();
            
            if (ModelState.IsValid)
            {       
                agenda.Actividad = model.title;
                agenda.ClassName = model.className;
                agenda.FechaHoraInicio = fecha;
                // A dropped event starts and ends at the same instant; a later dialog save or drag
                // gives it a real range.
                agenda.FechaHoraFinal = fecha;
                agenda.PremioID = model.PremioID;
                // New entries are marked active because GetEvents returns only active rows.
                agenda.IsActive = true;

                agendasRepository.GuardarAgenda(agenda, User.Identity.GetUserId());
            }

            JsonResult result = new JsonResult();
            result.Data = new
            {
                data = model
            };
            return result;
        }



        [HttpPost]
        public JsonResult SaveEvent([Bind(Include = "AgendaId, title, start, end, description, className, timeStart, timeEnd, dateUnix, PremioID")] CalendarViewModel model)
        {
            var fecha = FromUnixTime(model.dateUnix);
            
            var fechaINICIO = convertirFecha(model.start, model.timeStart);
            // The client's end date is treated as exclusive, so one day is removed before timeEnd
            // is attached: an end on day 11 with timeEnd "17:00" is stored as day 10 at 17:00.
            var fechaTEMP = model.end.AddDays(-1);
            var fechaFINAL = convertirFecha(fechaTEMP, model.timeEnd);

            
            
            if (ModelState.IsValid)
            {
                // newEvent is either saved as a new row or used only as the source of values for
                // an existing one.
                var newEvent = new Agendas()
                {

                    Actividad = model.title,
                    ClassName = model.className,
                    Descripcion = model.description,
                    FechaHoraInicio = fechaINICIO,
                    FechaHoraFinal = fechaFINAL,
                    PremioID = model.PremioID,
                    IsActive = true

                };

                // An AgendaId above zero means an existing entry, which keeps its own PremioID; if
                // that id is not found, nothing is saved. Zero or less creates a new entry.
                if (model.AgendaId > 0)
                {
                    Agendas agenda = agendasRepository.GetAgendaById(model.AgendaId);
                    if (agenda != null)
                    {
                        agenda.FechaHoraInicio = newEvent.FechaHoraInicio;
                        agenda.FechaHoraFinal = newEvent.FechaHoraFinal;
                        agenda.Descripcion = newEvent.Descripcion;
                        agenda.ClassName = newEvent.ClassName;
                        agenda.Actividad = newEvent.Actividad;
                        agenda.IsActive = true;

                        agendasRepository.GuardarAgenda(agenda, User.Identity.GetUserId());
                    }

                }
                else
                {
                    agendasRepository.GuardarAgenda(newEvent, User.Identity.GetUserId());
                }
            }

            JsonResult result = new JsonResult();
            result.Data = new
            {
                data = model
            };
            return result;


        }

        /// <summary>
        /// Changes only the title and description; success stays false when the id does not match a
        /// stored entry.
        /// </summary>
        public ActionResult EditEvent([Bind(Include = "AgendaId, title, description, PremioID")] CalendarViewModel model)
        {
            bool success = false;


            Agendas agenda = agendasRepository.GetAgendaById(model.AgendaId);
            if (agenda != null)
            {
                agenda.Actividad = model.title;
                agenda.Descripcion = model.description;
                agenda.IsActive = true;
                success = true;

                agendasRepository.GuardarAgenda(agenda, User.Identity.GetUserId());
            }

            JsonResult result = new JsonResult();
            result.Data = new
            {
                success = success
            };
            return result;
        }


        public ActionResult DeleteEvent(int AgendaId)
        {
            bool success = false;

            Agendas agenda = agendasRepository.GetAgendaById(AgendaId);
            if (agenda != null)
            {
               
                // Soft delete: the row stays in storage but no longer appears in GetEvents.
                agenda.IsActive = false;
                success = true;

                var userId = User.Identity.GetUserId();
                agendasRepository.GuardarAgenda(agenda, userId);
            }

            JsonResult result = new JsonResult();
            result.Data = new
            {
                success = success
            };
            return result;
        }

       
        public ViewResult Index(int? page, string Busqueda)
        {
            List<EventoCategoria> categorias = eventoCategoriaRepository.Categorias.ToList();
            ViewBag.Categorias = categorias;

            // The page number in the URL is 1-based and is turned into the 0-based index passed to
            // ToPagedList, so page 3 becomes 2 and a missing page becomes 0.
            var pageNumber = page.HasValue ? page.Value - 1 : 0;

            if (Busqueda != null && page == null)
            {
                pageNumber = 0;
            }
            // The current search text is handed to the view so it can keep the filter across
            // pages.
            ViewBag.CurrentFilter = Busqueda;

            var userId = User.Identity.GetUserId();

            // Unlike GetEvents, this list includes inactive entries and is not filtered by
            // PremioID.
            var FechaAgenda = from a in agendasRepository.Agendas
                              orderby a.Descripcion
                                   select a;


            if (!String.IsNullOrEmpty(Busqueda))
            {
                // Both sides are upper-cased, so the match ignores case. A filtered list is sorted
                // by description descending, an unfiltered one ascending.
                FechaAgenda = from a in FechaAgenda
                                where a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())
                                orderby a.Descripcion descending
                                  select a;
            }
            // All matching rows are loaded with ToList before paging, so paging happens in memory.
            return View(FechaAgenda.ToList().ToPagedList(pageNumber, defaultPageSize));
        }



        // Agregar nueva categira     
        [HttpPost]
        public JsonResult CrearEventoCategoria([Bind(Include = "Categoria, Color")] CategoriaViewModel categoria)
        {

            // The category is built before validation, and the response returns it even when it
            // was not saved.
            var newCat = new EventoCategoria()
            {
                Categoria = categoria.Categoria,
                Color = categoria.Color
            };
            
            if (ModelState.IsValid)
            {
                eventoCategoriaRepository.GuardarCategoria(newCat);
            }

           
            JsonResult result = new JsonResult();
            result.Data = new
            {
                data = newCat
            };
            return result;
        }

       


        public ViewResult EditarAgenda(int agendaID)
        {

            // FirstOrDefault yields null when no entry has this id, and that null is passed to the
            // view.
            Agendas agenda = this.agendasRepository.Agendas.FirstOrDefault(p => p.AgendaID == agendaID);

           
            // Both values are the current server time, formatted with the server's current
            // culture.
            ViewBag.FechaCreada = DateTime.Now.ToString();

            ViewBag.FechaModificada = DateTime.Now.ToString();

            return View(agenda);
        }



        [HttpPost]
        public ActionResult EditarAgenda(Agendas agendas)
        {
            if (ModelState.IsValid)
            {
                agendasRepository.GuardarAgenda(agendas, User.Identity.GetUserId());
                // TempData keeps the message across the redirect to Index.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", agendas.Descripcion);
                return RedirectToAction("Index");
            }
            else
            {
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar la Agenda");
                return View(agendas);
            }
        }

        //crear nuevo

        public ViewResult CrearAgenda()
        {
            ViewBag.FechaCreada = DateTime.Now.ToString();

            ViewBag.FechaModificada = DateTime.Now.ToString();

            // Creation reuses the EditarAgenda view with a blank Agendas object.
            return View("EditarAgenda", new Agendas());
        }




        //desactivar agenda
        public ActionResult InactivarAgenda(int agendaID)
        {
            // ModelState in this action covers only the binding of the agendaID parameter.
            if (ModelState.IsValid)
            {
                agendasRepository.InactivarAgendas(agendaID, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", agendaID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", agendaID);
            }
            return RedirectToAction("Index");
        }



        // Convert string and time to date
        private DateTime convertirFecha(DateTime fecha, string hora)
        {
            // The date is written as dd/MM/yyyy and parsed back with the same es-DO culture, so
            // day and month cannot swap. For example, 5 March with hora "14:30" becomes
            // "05/03/<year> 14:30" and parses as 5 March at 14:30. A hora that does not parse
            // makes DateTime.Parse throw FormatException.
            var culturaDominicana = new CultureInfo("es-DO");

            var newFecha = fecha.Date.ToString("dd/MM/yyyy", culturaDominicana) + ' ' + hora;

            return DateTime.Parse(newFecha, culturaDominicana);
        }


        public DateTime FromUnixTime(long unixTime)
        {
            // The result has DateTimeKind.Utc; no conversion to local time is done.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(unixTime);
        }





    }
}
