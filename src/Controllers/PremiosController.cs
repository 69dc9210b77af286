/*
 * Handles the web pages that list premios, create and edit them with their linked guias, and
 * switch a premio's state. The GET edit actions fill a PremioModel with every guia plus the
 * premio's current PremioGuia links, and load the tipo de premio choices into ViewBag. The POST
 * edit saves the premio first, then calls AsignacionPremioGuia, which reactivates, creates or
 * deactivates PremioGuia rows until they match the submitted guia ids. CambiarEstado toggles a
 * premio's state and, when the premio ends up inactive, closes the institution postulations and
 * deactivates the postulantes tied to it. All data access goes through the repositories handed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Utilities;
using ProyectoCalidad.WebUI.Models;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class PremiosController : Controller
    {
        private IPremioRepository premioRepository;
        private IPremioGuiaRepository PremioGuiaRepository;
        private readonly IGuiaRepository GuiaRepository;
        private readonly IAgendasRepository AgendaRepository;
        private readonly IInstitucionPostulanteRepository _institucionPostulante;
        private readonly IPostulanteRepository _postulanteRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        /// <summary>
        /// Each dependency is stored exactly as passed in, and the controller never creates a
        /// repository itself.
        /// </summary>
        public PremiosController(IPostulanteRepository postulanteRepository, IInstitucionPostulanteRepository institucionPostulante, IAgendasRepository agendaRepository, IPremioGuiaRepository premioGuiaRepository, IPremioRepository premioRepo, IGuiaRepository GuiaRepo)
        {
            premioRepository = premioRepo;
            GuiaRepository = GuiaRepo;
            PremioGuiaRepository = premioGuiaRepository;
            _institucionPostulante = institucionPostulante;
            _postulanteRepository = postulanteRepository;
            AgendaRepository = agendaRepository;
        }

        public ViewResult Index(int? page, string Busqueda)
        {
            // Loads every premio into a list, ordered by PremioID, for the view.
            var premios = premioRepository.Premio.OrderBy(x => x.PremioID).ToList();

            return View(premios);
        }

        public ViewResult CrearPremio()
        {
            // Fills ViewBag.TipoPremioID with no option preselected.
            PoblarTipoPremioDropDownList();
            var premioModel = new PremioModel
            {
                Guias = GuiaRepository.Guias.ToList(),
                PremioGuiaList = new List<PremioGuia>()
            };
            // Reuses the EditarPremio view for creation, with Premio left unset and an empty link
            // list.
            return View("EditarPremio", premioModel);
        }

        public ActionResult EditarPremio(int id)
        {
            Premio premio = premioRepository.Premio
                 .FirstOrDefault(p => p.PremioID == id);
            // An unknown id sends the user back to Index with a message instead of showing an
            // empty form.
            if (premio == null)
            {
                EnviarMensaje.Enviar(TempData, "red", 0); 
                return RedirectToAction("Index");
            }
            // Only inactive premios can be edited, so an active one redirects to Index with an
            // explanation.
            if (premio.Estado)
            {
                EnviarMensaje.Enviar(TempData, "Premio activo", "red", "El premio con el ID: " + id + " está activo, actualmente no puede cambiar nada del premio");
                return RedirectToAction("Index");
            }
            var premioModel = new PremioModel
            {
                Premio = premio,
                Guias = GuiaRepository.Guias.ToList(),
                PremioGuiaList = PremioGuiaRepository.GetPremioGuiaByPremioId(premio.PremioID).ToList()
            };
            // Preselects the premio's current tipo in the dropdown.
            PoblarTipoPremioDropDownList(premio.TipoPremioID);
            return View(premioModel);
        }
        //evento para cambiar el estado del premio
        [HttpPost, ValidateAntiForgeryToken]
        public async Task<bool> CambiarEstado(int? id)
        {
            // A missing id returns false without touching any data.
            if (id == null)
            {
                return false;
            }

            // The repository switches the state and reports success, and the premio is then
            // reloaded to learn which state it ended in.
            var wasChangedCorrectly = await premioRepository.CambiarEstadoAsync(id);
            
            //comprueba si la cambió correctamente
            if (wasChangedCorrectly)
            {
                var checkPremio = premioRepository.GetPremioGetById(id);
                //si ha sido desactivado el premio desactiva los filtros de las instituciones como el estado para que estas puedan postular a otros
                //y cierra los postulante  para que el integrante no pueda posutlar
                if (!checkPremio.Estado)
                {
                    // Only after a deactivation, every institution postulation for this premio is
                    // set to CERRADO and saved one row at a time.
                    var instituciones = _institucionPostulante.InstitucionPostulantes.Where(p => p.PremioID == id).ToList();

                    foreach (var institucion in instituciones)
                    {
                        institucion.Estado = "CERRADO";
                        try
                        {
                            await _institucionPostulante.SaveOneAsync(institucion);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            // The first failed save stops the loop and returns false; rows saved
                            // before it keep their new state, and the postulantes are left
                            // unchanged.
                            return false;
                        }
                    }
                    // Next, every postulante of the premio is marked inactive, again saving each
                    // row separately.
                    var postulantes = _postulanteRepository.Postulantes.Where(p => p.PremioID == id).ToList();

                    foreach (var postulante in postulantes)
                    {
                        postulante.IsActive = false;
                        try
                        {
                            await _postulanteRepository.SaveOneAsync(postulante);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            return false;
                        }
                    }

                }

            }
            // Also reached when the premio was activated, since in that case nothing else is
            // changed.
            return true;
        }


        [HttpPost]
        public ActionResult EditarPremio(PremioModel model, List<int?> guiaIds)
        {
            model.Guias = GuiaRepository.Guias.ToList();
            PoblarTipoPremioDropDownList(model.Premio.TipoPremioID);
            //GuardarPremio
            premioRepository.GuardarPremio(model.Premio, User.Identity.GetUserId());
            // Links are read after GuardarPremio, using the PremioID held in the model, so that
            // existing assignments can be compared with the submitted ids.
            var premioGuia = PremioGuiaRepository.GetPremioGuiaByPremioId(model.Premio.PremioID).ToList();
            //si no viene ninguna guia inactiva las asignadas y retorna
            if (guiaIds == null || !guiaIds.Any())
            {
                // With no guia ids submitted, every existing link is marked inactive rather than
                // deleted.
                premioGuia.ForEach(g => { g.Estado = false; PremioGuiaRepository.GuardarPremioGuia(g); });
                EnviarMensaje.Enviar(TempData, "green", "Se guardó el premio sin guias asignadas, puede asignarlas editando el premio");
                return RedirectToAction("Index");
            }

            // Otherwise the links are reconciled against the submitted ids.
            AsignacionPremioGuia(guiaIds, premioGuia, model);
            EnviarMensaje.Enviar(TempData,"green",1);
            return RedirectToAction("Index");
        }

        //inactiva el premio seleccionado

        public ActionResult InactivarPremio(int id)
        {
            // When ModelState is valid, the repository deactivates the premio and records the
            // current user id; in either case a message goes to TempData and the user returns to
            // Index.
            if (ModelState.IsValid)
            {
                //instancia un premiorepository y manda a guardar los cambios
                premioRepository.InactivarPremio(id, User.Identity.GetUserId());
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", id);
            }
            else
            {

                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", id);
            }

            return RedirectToAction("Index");
        }

        //Construye la lista de guias que se va a enviar al dropdownlist
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            // Only active guias are listed, ordered by Descripcion; GuiaID is the option value,
            // Descripcion is the text, and guiaSeleccionado marks the preselected option.
            var guiaQuery = from e in GuiaRepository.Guias
                            where e.Estado == true
                            orderby e.Descripcion
                            select e;
            ViewBag.GuiaID = new SelectList(guiaQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }

        //Construye la lista de agendas que se envían al dropdownlist

        private void PoblarAgendaDropDownList(object agendaSeleccionado = null)
        {
            // Same pattern for active agendas, read through the premio repository.
            var agendaQuery = from e in premioRepository.Agendas
                              where e.Estado == true
                              orderby e.Descripcion
                              select e;
            ViewBag.AgendaID = new SelectList(agendaQuery, "AgendaID", "Descripcion", agendaSeleccionado);
        }

        //Construye la lista de tipos de premio que se envían al dropdownlist
        private void PoblarTipoPremioDropDownList(object tipopremioSeleccionado = null)
        {
            // Same pattern for active tipos de premio, stored in ViewBag.TipoPremioID.
            var tipopremioQuery = from e in premioRepository.TipoPremio
                                  where e.Estado == true
                                  orderby e.Descripcion
                                  select e;
            ViewBag.TipoPremioID = new SelectList(tipopremioQuery, "TipoPremioID", "Descripcion", tipopremioSeleccionado);
        }

        /// <summary>
        /// Makes the premio's PremioGuia links match guiaIds. For example, take existing links for
        /// guias 1, 2 and 3 with guiaIds [2, 4]: link 2 is set active and saved, a new link for 4
        /// is built with that guia's Descripcion and saved, and then links 1 and 3 are set
        /// inactive.
        /// </summary>
        private void AsignacionPremioGuia(List<int?> guiaIds, List<PremioGuia> premioGuia, PremioModel model)
        {
            var nuevasGuias = new List<PremioGuia>();
            if (guiaIds.Any())
            {

                foreach (var id in guiaIds)
                {
                    // Searches only the links that were loaded before this call.
                    var premioGuiaExistente =
                        premioGuia.FirstOrDefault(p => p.GuiaID == id);

                    if (premioGuiaExistente == null)
                    {
                        var guia = new PremioGuia
                        {
                            PremioID = model.Premio.PremioID,
                            GuiaID = id.GetValueOrDefault(),
                            Descripcion = GuiaRepository.GetGuiaById(id).Descripcion,
                            Estado = true
                        };
                        nuevasGuias.Add(guia);

                        PremioGuiaRepository.GuardarPremioGuia(guia);
                    }
                    else
                    {
                        premioGuiaExistente.Estado = true;
                        // The existing object itself is added, so that Except below matches it and
                        // keeps it out of the inactive set.
                        nuevasGuias.Add(premioGuiaExistente);
                        PremioGuiaRepository.GuardarPremioGuia(premioGuiaExistente);
                    }
                }

                // Links that existed before the call but were not named in guiaIds are left over
                // here and get deactivated.
                var guiasInactivas = premioGuia.Except(nuevasGuias).ToList();
                if (guiasInactivas.Any())
                {
                    foreach (var guia in guiasInactivas)
                    {
                        guia.Estado = false;
                        PremioGuiaRepository.GuardarPremioGuia(guia);
                    }
                }
            }
        }

    }

}
