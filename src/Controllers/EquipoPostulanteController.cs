/*
 * Assigns applicant institutions to evaluation teams within a premio, keeping one EquipoEvaluador
 * row per institution and team. Index counts the rows per team. The create and edit GET actions
 * build a checkbox list of institutions, leaving out any that another team already holds. The POST
 * action compares the checked ids with the team's current rows, deactivates the dropped rows and
 * saves new rows, passing the signed-in user's id to the repository. The private drop-down helpers
 * store SelectLists in ViewBag under keys named after the bound properties (PremioID, EquipoID,
 * InstitucionPostulanteID).
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class EquipoPostulanteController : Controller
    {
       /// <summary>
       /// Supplies the EquipoEvaluador assignment rows that every action reads or changes; one row
       /// links one institution to one team for one premio.
       /// </summary>
       private readonly IEquipoEvaluadorRepository EquipoPostulanteRepository;
       private readonly IPremioRepository PremioRepository;
       private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
       private readonly IEquiposRepository EquipoRepository;
        public EquipoPostulanteController(IEquipoEvaluadorRepository equipoPostulanteRepository, IPremioRepository premioRepository, IInstitucionPostulanteRepository institucionPostulanteRepository,IEquiposRepository equipoRepository)
        {
            EquipoPostulanteRepository = equipoPostulanteRepository;
            PremioRepository= premioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            EquipoRepository = equipoRepository;
        }
        public ActionResult Index(int Id)
        {
            // Grouping by team, description, Estado and PremioID gives one view-model row per
            // team, and Postulantes is that group's row count: three rows for team 4 give
            // Postulantes = 3. If a team's rows have mixed Estado values, the team appears twice,
            // once for each state.
            var equipos = EquipoPostulanteRepository.EquipoEvaluador.Where(e => e.PremioID == Id).
                                  GroupBy(e => new { e.EquipoID, e.Equipo.Descripcion, e.Estado,e.PremioID}).
                                  Select(e => new EquipoEvaluadorViewModel(){
                                      EquipoID = e.Key.EquipoID,
                                      EquipoDescripcion = e.Key.Descripcion,
                                      EquipoEstado = e.Key.Estado,
                                      PremioID = e.Key.PremioID,
                                      Postulantes = e.Count()
                                  }).ToList();
            // Id is a premio id here; the premio goes to the view alongside the team list.
            Premio premio = PremioRepository.GetPremioGetById(Id);
            ViewBag.Premio = premio;
            return View(equipos);
        }

        public ActionResult CrearEquipoPostulante(int id)
        {
            PremiosActivosDropDownList();
            InstitucionesPostulantesActivasDropDownList();
            EquipoDropDownList();
            var equipo = new EquipoEvaluador();
            equipo.PremioID = id;
            //Guardo una lista con los id de postulantes ya asignados en algun equipo
            int[] institucionesAsignadas = EquipoPostulanteRepository.EquipoEvaluador.Select(x => x.InstitucionPostulanteID).ToArray();
            List<InstitucionPostulante> postulantes = InstitucionPostulanteRepository.InstitucionPostulantes.OrderBy(a => a.InstitucionNombre).ToList();
            // The list is filtered in memory after ToList, so Contains runs against the local
            // array rather than in the query.
            postulantes.RemoveAll(x => institucionesAsignadas.Contains(x.InstitucionPostulanteID));
            // No EquipoID is set; the POST gets the team from the form's EquipoID drop-down.
            var viewModel = new EquiposListViewModel()
            {
                Postulantes = postulantes,
                Estado = true,
                PremioID = id
            };
            ViewBag.Title = "Asignar Memoria";
            // The create form reuses the edit view, so both submit to the same POST action.
            return View("EditarEquipoPostulante", viewModel);
           
        }

        /// <summary>
        /// id is a team id here, not a premio id.
        /// </summary>
        public ActionResult EditarEquipoPostulante(int id)
        {
            // Rows are matched by team only, across all premios; First() below needs at least one
            // row, so a team with no rows throws InvalidOperationException.
            List<EquipoEvaluador> equipos = EquipoPostulanteRepository.EquipoEvaluador.Where(x => x.EquipoID == id).ToList();
            int[] institucionesDelEquipo = equipos.Select(e => e.InstitucionPostulanteID).ToArray();
            // Only other teams' institutions are removed, so this team's members stay listed and
            // institucionesDelEquipo marks them as checked.
            int[] institucionesOtrosEquipos = EquipoPostulanteRepository.EquipoEvaluador.Where(x => x.EquipoID != id).Select(x => x.InstitucionPostulanteID).ToArray();
            PremiosActivosDropDownList(equipos.First().PremioID);
            EquipoDropDownList(equipos.First().EquipoID);
            List<InstitucionPostulante> postulantes = InstitucionPostulanteRepository.InstitucionPostulantes.OrderBy(a => a.InstitucionNombre).ToList();
            postulantes.RemoveAll(x => institucionesOtrosEquipos.Contains(x.InstitucionPostulanteID));
            var viewModel = new EquiposListViewModel()
            {
                Postulantes = postulantes,
                InstitucionPostulanteID = institucionesDelEquipo,
                EquipoDescripcion = equipos.First().Equipo.Descripcion,
                EquipoID = equipos.First().EquipoID,
                Estado = equipos.First().Estado,
                Premio = equipos.First().Premio,
                PremioID = equipos.First().PremioID
            };
            ViewBag.Title = "Reasignar Memorias";
            return View(viewModel);
        }

        /// <summary>
        /// ListaPostulantes holds the checked institution ids; it binds as null when nothing is
        /// checked.
        /// </summary>
        [HttpPost]
        public ActionResult EditarEquipoPostulante(EquipoEvaluador model, int[] ListaPostulantes)
        {
            // Binding results are discarded; the action never checks them.
            ModelState.Clear();
            model.FechaHoraCreacion = DateTime.Now;
            model.FechaHoraVisita = DateTime.Now;
            model.AprobacionVisita = "";
            model.AprovacionUsuarioVisita = "";
            //Capturo el nombre del equipo a partir del id del modelo
            var nombreEquipo = EquipoRepository.Equipos.Where(e => e.EquipoID == model.EquipoID).Select(x => x.Descripcion).FirstOrDefault();
            //Captura los equipos del modelo
            var equipos = EquipoPostulanteRepository.EquipoEvaluador.Where(x => x.PremioID == model.PremioID).Where(x => x.EquipoID == model.EquipoID).ToList();
            var postulantes = InstitucionPostulanteRepository.InstitucionPostulantes.OrderBy(a => a.InstitucionNombre);
            //Actualizar equipo con postulantes seleccionados
            List<int> add = new List<int>();
            List<int> remove = new List<int>();
            // A null selection becomes an empty set, so every current member of the team ends up
            // in remove.
            var selectedPostulantes = new HashSet<int>(ListaPostulantes ?? new int[0]);
            // Example: the team holds institutions {1, 2} and {2, 3} is checked, so the loop adds
            // 3 and removes the row for 1. Checked ids that are missing from the repository are
            // ignored because the loop only walks repository institutions.
            var equipoPostulantes = new HashSet<int>(equipos.Select(c => c.InstitucionPostulanteID));
            //Recorre la lista de postulantes
            foreach (var postulante in postulantes)
            {
                //Si el postulante esta en la seleccion
                if (selectedPostulantes.Contains(postulante.InstitucionPostulanteID))
                {
                    //Si el postulante no esta dentro del equipo listar para agregar
                    if (!equipoPostulantes.Contains(postulante.InstitucionPostulanteID))
                    {
                        add.Add(postulante.InstitucionPostulanteID);
                    }
                }
                else
                {
                    //Si el postulante esta en el equipo listar para remover
                    if (equipoPostulantes.Contains(postulante.InstitucionPostulanteID))
                    {
                        // This always finds a row, since equipoPostulantes was built from equipos;
                        // remove collects row ids, not institution ids.
                        var equipoEvaluador = equipos.FirstOrDefault(x => x.InstitucionPostulanteID == postulante.InstitucionPostulanteID);
                        remove.Add(equipoEvaluador.EquipoEvaluadorID);
                    }

                }

            }
         
            //Remover elementos del equipo
            for(var i = 0; i < remove.Count(); i++)
            {
              // Inactiva la posicion del equipo, ingresa el id del usuario que realiza la acción
                EquipoPostulanteRepository.RemoveEquipoEvaluador(remove[i], User.Identity.GetUserId());
            }
            bool agregado = true;
            //Crea los nuevos equipos
            List<EquipoEvaluador> nuevosEquipos = new List<EquipoEvaluador>();
            for (var i = 0; i < add.Count(); i++)
            {
                // Each new row is active and stamped with the current time, and it takes the
                // premio, team and form data from the posted model; Descripcion copies the team's
                // description looked up above.
                EquipoEvaluador equipo = new EquipoEvaluador
                {
                    InstitucionPostulanteID = add[i],
                    AprobacionVisita = model.AprobacionVisita,
                    FormularioVisita =  model.FormularioVisita,
                    PremioID = model.PremioID,
                    FechaHoraVisita = DateTime.Now,
                    FechaHoraCreacion = DateTime.Now,
                    EquipoID = model.EquipoID,
                    Estado = true,
                    AprovacionUsuarioVisita="si",
                    Descripcion = nombreEquipo
                };
                // All rows are built before any are saved; each is then saved by its own
                // repository call.
                nuevosEquipos.Add(equipo);
             }
             //Guarda los nuevos equipos
             foreach (var item in nuevosEquipos)
             {
                // Guarda el equipo, ingresa el id del usuario que realiza la acción
                 EquipoPostulanteRepository.GuardarEquipoEvaluador(item, User.Identity.GetUserId());
             }           

            //Si equipo fue guardado con exito

            if (agregado)
            {
                // Both the create and edit flows return to the team list of the premio that was
                // posted.
                return RedirectToAction("Index", new { Id = model.PremioID });
            }
            else
            {
                PremiosActivosDropDownList(model.PremioID);
                InstitucionesPostulantesActivasDropDownList(ListaPostulantes);
                return RedirectToAction("EditarEquipoPostulante", model.PremioID);
            }


        }

        private void UpdateEquipoPostulante(int[] selectedPostulantes, List<InstitucionPostulante> postulantesEquipoPremio, List<InstitucionPostulante> institucionPostulantes, EquipoEvaluador equipoToUpdate)
        {
            //No hago nada si nes hay postulantes seleccionados
            if (selectedPostulantes == null)
            {
                return;
            }
            var selectedPostulantesHS = new HashSet<int>(selectedPostulantes);
            var equipoPostulantesHS = new HashSet<int>(postulantesEquipoPremio.Select(c => c.InstitucionPostulanteID));
            foreach (var postulante in institucionPostulantes)
            {
                // Analiza si el postulante esta marcado en la vista

                if (selectedPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                {
                    // Si el postulante esta marcado en la vista y el equipo no lo contiene 
                    if (!equipoPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                    {
                    }
                }
                else
                {
                   // Si el postulante no esta marcado en la vista y el equipo lo contiene

                    if (equipoPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                    {
                    }

                }
                
            }
            
        }


        /// <summary>
        /// id is an EquipoEvaluador row id; the row is read again after it is inactivated to find
        /// its premio, so it must still be retrievable at that point.
        /// </summary>
        public ActionResult CambiarEstado(int id)
        {
            // Inactiva el equipo, ingresa el id del usuario que realiza la acción
            EquipoPostulanteRepository.InactivarEquipoEvaluador(id, User.Identity.GetUserId());
            return RedirectToAction("Index", new { Id = EquipoPostulanteRepository.GetEquipoEvaluadorById(id).PremioID });
        }
        //Crear los selectlist para los distintos desplegables

        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {
            // Lists only premios with Estado true, ordered by description.
            var Query = from b in PremioRepository.Premio
                        where b.Estado == true
                        orderby b.Descripcion
                        select b;
            // The ViewBag key matches the PremioID property, so the view's drop-down binds to it;
            // the optional argument preselects a premio.
            ViewBag.PremioID = new SelectList(Query, "PremioID", "Descripcion", PremioSeleccionado);
        }

        private void InstitucionesPostulantesActivasDropDownList(int[] InstitucionPostulanteSeleccionada=null)
        {
            // Unlike the other lists, institutions are not filtered by state.
            var Query = from b in InstitucionPostulanteRepository.InstitucionPostulantes
                        orderby b.InstitucionNombre
                        select b;
            ViewBag.InstitucionPostulanteID = new SelectList(Query, "InstitucionPostulanteID", "InstitucionNombre", InstitucionPostulanteSeleccionada);
        }
        private void EquipoDropDownList(object EquipoSeleccionado = null)
        {
            // ToList runs before Select, so the name concatenation and the Equipos objects are
            // built in memory rather than translated by the query provider; the display text is
            // Nombre, a space, then Descripcion.
            var equiposDropDown = EquipoRepository.Equipos.
                                     Where(a => a.Estado == true)
                                      .OrderBy(a => a.EquipoID)
                                      .ToList()
                                      .Select(x => new Equipos { EquipoID = x.EquipoID, Nombre = x.Nombre +" "+ x.Descripcion  });
            ViewBag.EquipoID = new SelectList(equiposDropDown, "EquipoID", "Nombre", EquipoSeleccionado);
        }

      

    }
}
