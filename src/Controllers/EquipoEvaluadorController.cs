/*
 * An ASP.NET MVC controller that assigns applicant institutions to evaluator teams within a prize,
 * and drives the team-level consensus on each institution. Index, the GET actions and the dropdown
 * helpers read the repositories into view models and ViewBag entries. The POST
 * EditarEquipoEvaluador compares the posted selection with the team's active EquipoEvaluador rows,
 * then removes and inserts rows through the repository. Consensuar moves a row through two stages;
 * on the second it fills the shared Puntuacion list via sp_CalculoPuntuacion and may set the
 * institution to DELIBERACIÓN. EnviarNotificacionEvaluadoresPorEquipo collects a team's
 * institutions and evaluators and emails each member a filled HTML template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Npgsql;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using ProyectoCalidad.Models;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity;
using System.Text.RegularExpressions;
using Microsoft.Ajax.Utilities;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Every action works on EquipoEvaluador rows: one row links one institution to one team for
    /// one prize, and Estado marks whether the row is active.
    /// </summary>
    public class EquipoEvaluadorController : Controller
    {
        /// <summary>
        /// Main store of team–institution rows; almost every action reads or writes it.
        /// </summary>
        private readonly IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IEquiposRepository EquipoRepository;
        /// <summary>
        /// Links users to prizes and teams. Consensuar uses its EquipoID to decide which team's row
        /// a user may approve.
        /// </summary>
        private readonly IEvaluadorPremioRepository EvaluadorPremioRepository;
        private readonly IInstitucionPublicaRepository OrganismoRepository;
        private readonly IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;

        /// <summary>
        /// Direct Entity Framework context, used only to run the scoring procedure in
        /// sp_CalculoPuntuacion.
        /// </summary>
        EFDbContext db = new EFDbContext();
        /// <summary>
        /// State shared by two methods: sp_CalculoPuntuacion overwrites this list, and Consensuar
        /// sums it straight afterwards. It must be refilled before each read.
        /// </summary>
        List<sp_CalculoPuntuacion> Puntuacion = new List<sp_CalculoPuntuacion>();
        

        /// <summary>
        /// Stores the injected repositories. Every action except the score query reads and writes
        /// through them.
        /// </summary>
        public EquipoEvaluadorController(IEquipoEvaluadorRepository equipoEvaluadorRepository, IUsuariosRepository usuarioRepository, IPremioRepository premioRepository, IInstitucionPostulanteRepository institucionPostulanteRepository, IEquiposRepository equipoRepository, IEvaluadorPremioRepository evaluadorPremioRepository,
            IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, IInstitucionPublicaRepository organismoRepository)
        {
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            UsuarioRepository = usuarioRepository;
            PremioRepository = premioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            EquipoRepository = equipoRepository;
            EvaluadorPremioRepository = evaluadorPremioRepository;
            OrganismoRepository = organismoRepository;
            GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
        }


        /// <summary>
        /// Id is a PremioID. Active rows are collapsed to one view-model entry per team, because
        /// DistinctBy keeps the first row of each EquipoID. The loop then adds all of that team's
        /// institutions. Example: team 5 with active rows for institutions 10 and 11 yields a
        /// single entry whose InstitucionesPostulantes holds both.
        /// </summary>
        public ActionResult Index(int Id)
        {
            List<EquipoEvaluadorViewModel> equipos = EquipoEvaluadorRepository.EquipoEvaluador.Where(e => e.PremioID == Id && e.Estado == true).Select(e => new EquipoEvaluadorViewModel()
            {
                EquipoEvaluadorID = e.EquipoEvaluadorID,
                EquipoID = e.EquipoID,
                EquipoDescripcion = e.Descripcion,
                Equipo = e.Equipo,
                EquipoEstado=e.Estado,
                Premio=e.Premio,
                PremioID=e.PremioID
            }).DistinctBy(x => x.EquipoID).ToList();

            foreach (EquipoEvaluadorViewModel item in equipos)
            {
                // Matches evaluators by team only, not by prize. A non-empty result is added as a
                // single nested list, not as separate items.
                List<EvaluadorPremio> evaluadorPremios = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == item.EquipoID).ToList();
                if (evaluadorPremios.Any())
                {
                    item.Evaluadores.Add(evaluadorPremios);
                }

                // Queries the team's active rows again, without the prize filter from the first
                // query, so every active institution of the team is listed.
                foreach (EquipoEvaluador equipoEvaluador in EquipoEvaluadorRepository.EquipoEvaluador.Where(x=>x.EquipoID == item.EquipoID && x.Estado == true).ToList())
                {
                    InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(equipoEvaluador.InstitucionPostulanteID);
                    item.InstitucionesPostulantes.Add(institucionPostulante);
                }

            }

            // AsEnumerable makes DistinctBy run in memory, leaving one active score row per
            // institution for the view.
            var gpp = GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.Where(x => x.Estado == true).AsEnumerable().DistinctBy(x => x.InstitucionPostulanteID).ToList();
            ViewBag.gpp = gpp;

            ViewBag.premioID = Id;
            ViewBag.premio = PremioRepository.GetPremioGetById(Id);
            return View(equipos);
        }

        /// <summary>
        /// Here id is a PremioID. The form offers only institutions of this prize whose Estado
        /// contains "POSTUL" and that sit on no active team yet.
        /// </summary>
        public ActionResult CrearEquipoEvaluador(int id)
        {
            // The three helpers fill ViewBag.PremioID, ViewBag.InstitucionPostulanteID and
            // ViewBag.EquipoID, which the shared edit view binds its dropdowns to.
            PremiosActivosDropDownList();
            InstitucionesPostulantesActivasDropDownList();
            EquipoDropDownList(id);

            EquipoEvaluador equipo = new EquipoEvaluador();
            equipo.PremioID = id;
            // Obtiene la lista de IDs de las instituciones que ya están asociadas a un equipo
            int[] equiposAsociados = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.Estado == true)
                                            .Select(x => x.InstitucionPostulanteID)
                                            .ToArray();

            // Obtiene la lista de instituciones del premio cuyo estado contiene "POSTUL"
            List<InstitucionPostulante> institucionPostulantes = InstitucionPostulanteRepository.InstitucionPostulantes
                .Where(x => x.Estado.Contains("POSTUL"))
                .Where(x => x.PremioID == id)
                .OrderBy(a => a.InstitucionNombre)
                .ToList();
            // The exclusion list covers active rows of every prize. Since the candidates are
            // already limited to this prize, only their own assignments matter.
            institucionPostulantes.RemoveAll(x => equiposAsociados.Contains(x.InstitucionPostulanteID));

            // Obtiene la lista de equipos activos
            List<Equipos> equipos = EquipoRepository.Equipos.Where(x => x.Estado == true).ToList();

            // Crea un nuevo objeto ViewModel con la lista de instituciones postulantes disponibles y equipos activos
            EquiposListViewModel viewModel = new EquiposListViewModel
            {
                Postulantes = institucionPostulantes,
                Equipos = equipos,
                Estado = true,
                PremioID = id
            };
            // One view serves both creating and reassigning, so the title tells the two apart.
            ViewBag.Title = "Asignar Memoria";



            // Uses the edit view with no preselected institutions, so the form starts with nothing
            // checked.
            return View("EditarEquipoEvaluador", viewModel);
        }

        /// <summary>
        /// Here id is an EquipoID. Unlike the create action, this matches Estado exactly against
        /// "POSTULANDO".
        /// </summary>
        public ActionResult EditarEquipoEvaluador(int id, int premioID)
        {
            // busca los elementos del equipo
            List<EquipoEvaluador> equipoEvaluadores = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID == id && x.Estado == true).ToList();

            // These IDs come back as the preselected checkboxes of the form.
            int[] institucionesDelEquipo = equipoEvaluadores.Select(e => e.InstitucionPostulanteID).ToArray();

            // Institutions held by other active teams are hidden. An institution can then be
            // picked by at most one active team, while this team's own institutions stay visible.
            int[] institucionesOtrosEquipos = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID != id && x.Estado == true)
                                            .Select(x => x.InstitucionPostulanteID)
                                            .ToArray();

            // First needs at least one active row for the team. With none, it throws
            // InvalidOperationException before the view is built.
            PremiosActivosDropDownList(equipoEvaluadores.First().PremioID);
            // Limits the team dropdown to teams of premioID and preselects the current team.
            EquipoDropDownList(premioID, equipoEvaluadores.First().EquipoID);

            // busca las instituciones del premio que se encuentran en estado postulando
            List<InstitucionPostulante> institucionPostulantes = InstitucionPostulanteRepository.InstitucionPostulantes
                .Where(x => x.PremioID == premioID)
                .Where(x => x.Estado == "POSTULANDO").OrderBy(a => a.InstitucionNombre)
                .ToList();

            // Elimina las instituciones que ya están asociadas a otro equipo
            institucionPostulantes.RemoveAll(x => institucionesOtrosEquipos.Contains(x.InstitucionPostulanteID));

            // The team description, state and prize are taken from the team's first active row,
            // since all of its rows belong to the same team.
            EquiposListViewModel viewModel = new EquiposListViewModel
            {
                Postulantes = institucionPostulantes,
                InstitucionPostulanteID = institucionesDelEquipo,
                EquipoDescripcion = equipoEvaluadores.First().Equipo.Descripcion,
                EquipoID = equipoEvaluadores.First().EquipoID,
                Estado = equipoEvaluadores.First().Estado,
                Premio = equipoEvaluadores.First().Premio,
                PremioID = equipoEvaluadores.First().PremioID
            };
            // Title that marks the shared view as reassigning a team's institutions.
            ViewBag.Title = "Reasignar Memorias";

            return View(viewModel);
        }

        /// <summary>
        /// Brings the team's active rows for model.PremioID and model.EquipoID in line with the
        /// checked institutions in ListaPostulantes. Unchanged institutions keep their rows.
        /// </summary>
        [HttpPost]
        public ActionResult EditarEquipoEvaluador(EquipoEvaluador model, int[] ListaPostulantes)
        {

            // Drops the binding errors of the posted model. This action does not validate it.
            ModelState.Clear();
            // These defaults are copied into each new row below. New assignments therefore start
            // with an empty AprobacionVisita, which Consensuar reads as the first stage.
            model.FechaHoraCreacion = DateTime.Now;
            model.FechaHoraVisita = DateTime.Now;
            model.AprobacionVisita = "";
            model.AprovacionUsuarioVisita = "";

            // The team description becomes Descripcion on every new row. It is null when no team
            // matches.
            var nombreEquipo = EquipoRepository.Equipos.Where(e => e.EquipoID == model.EquipoID).
                Select(x => x.Descripcion).FirstOrDefault();


            // Creación de un HashSet de las instituciones postulantes seleccionadas
            var postulantesSeleccionados = new HashSet<int>(ListaPostulantes ?? new int[0]);
            // The team's active rows for this prize: the current state the selection is compared
            // with.
            var idsEquipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador
                .Where(x => x.PremioID == model.PremioID)
                .Where(x => x.EquipoID == model.EquipoID && x.Estado == true)
                .ToList();
            // All institutions in state POSTULANDO, across prizes. Institutions in any other state
            // are neither added nor removed, whatever was checked.
            var postulantes = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.Estado == "POSTULANDO").OrderBy(a => a.InstitucionNombre);

            // postulantesNuevos collects institution IDs that need a new row.
            // equiposExistentesIDAEliminar collects EquipoEvaluadorIDs of rows to remove.
            List<int> postulantesNuevos = new List<int>();
            List<int> equiposExistentesIDAEliminar = new List<int>();
            // Set of institutions the team holds now, for fast lookups during the comparison.
            var InstitucionPostulanteIDs = new HashSet<int>(idsEquipoEvaluador.Select(c => c.InstitucionPostulanteID));
            // Compares the two sets. Example: the team holds {10, 11} and {11, 12} is posted. Then
            // 12 is added, the row for 10 is removed, and 11 is left alone. Posting nothing (null)
            // removes every current row.
            foreach (var postulante in postulantes)
            {
                if (postulantesSeleccionados.Contains(postulante.InstitucionPostulanteID))
                {
                    if (!InstitucionPostulanteIDs.Contains(postulante.InstitucionPostulanteID))
                    {
                        postulantesNuevos.Add(postulante.InstitucionPostulanteID);

                    }
                }
                else
                {
                    if (InstitucionPostulanteIDs.Contains(postulante.InstitucionPostulanteID))
                    {
                        EquipoEvaluador equipoAEliminar = idsEquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == postulante.InstitucionPostulanteID);
                        equiposExistentesIDAEliminar.Add(equipoAEliminar.EquipoEvaluadorID);

                    }
                }

            }

            // Remover equipos eliminados
            for (int a = 0; a < equiposExistentesIDAEliminar.Count(); a++)
            {
                // Removals run before inserts and pass the current user's ID to the repository.
                EquipoEvaluadorRepository.RemoveEquipoEvaluador(equiposExistentesIDAEliminar[a], User.Identity.GetUserId());
            }

            bool aplicacionExitosa = true;

            // Iterar sobre la lista de IDs de postulantes y guardar cada institución como un EquipoEvaluador separado.
            List<EquipoEvaluador> equipoEvaluadorList = new List<EquipoEvaluador>();

            // Builds one new active row per newly checked institution, all with the same team,
            // prize and creation time.
            for (int p = 0; p < postulantesNuevos.Count(); p++)
            {
                var ee = new EquipoEvaluador
                {
                    InstitucionPostulanteID = postulantesNuevos[p],
                    AprobacionVisita = model.AprobacionVisita,
                    FormularioVisita = model.FormularioVisita,
                    PremioID = model.PremioID,
                    FechaHoraVisita = DateTime.Now,
                    FechaHoraCreacion = DateTime.Now,
                    EquipoID = model.EquipoID,
                    Estado = true,
                    AprovacionUsuarioVisita = model.AprovacionUsuarioVisita,
                    Descripcion = nombreEquipo,

                };
                equipoEvaluadorList.Add(ee);

            }

            foreach (var e in equipoEvaluadorList)
            {
                // Saves each new row separately, tagged with the current user's ID.
                EquipoEvaluadorRepository.GuardarEquipoEvaluador(e, User.Identity.GetUserId());
            }



            if (aplicacionExitosa)
            {
                // Goes back to the prize's team list.
                return RedirectToAction("Index", new { id = model.PremioID });
            }
            else
            {
                PremiosActivosDropDownList(model.PremioID);
                InstitucionesPostulantesActivasDropDownList(ListaPostulantes);
                return RedirectToAction("EditarEquipoEvaluador", new { id = model.PremioID });
            }

        }

        /// <summary>
        /// Records one consensus step for institution id in prize premioID and returns whether a
        /// row changed. The caller must be registered as an evaluator of the prize, and only the
        /// row of that user's own team can be changed.
        /// </summary>
        public bool Consensuar(int id, int premioID)
        {
            var usuarioActual = User.Identity.GetUserId();
            ApplicationUser user = UsuarioRepository.GetUsuariosById(usuarioActual);
            // The first EvaluadorPremio record of this user for the prize decides the team. Its
            // EquipoID is used in the row lookup below.
            var usuarioPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == premioID);
            if (usuarioPremio == null)
            {
                return false;
            }

            // Only an active row that links this institution to this team within this prize
            // qualifies. Without one, nothing is saved.
            var equipo = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == id && x.PremioID == premioID && x.Estado == true && x.EquipoID == usuarioPremio.EquipoID);
            if (equipo == null)
            {
                return false;
            }


            // Holds whoever made the latest step, whichever stage it was.
            equipo.AprovacionUsuarioVisita = user.Id;

            // Cada memoria tiene dos estados, de necesitar los dos consensuos
            if (string.IsNullOrEmpty(equipo.AprobacionVisita))
            {
                // First stage: an empty approval is marked COMPLETO. The next call goes to the
                // else branch.
                equipo.AprobacionVisita = "COMPLETO";
                equipo.FechaHoraVisita = DateTime.Now;

            }
            else
            {
                // Second stage, and any later call: marks the form complete and re-scores the
                // institution.
                equipo.FormularioVisita = "COMPLETO";
                equipo.FechaHoraVisita = DateTime.Now;

                InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(id);
                // Must run before the loop, because it replaces the Puntuacion list that the loop
                // sums.
                sp_CalculoPuntuacion(premioID, id);
                int puntuacion = 0;
                foreach (var items in Puntuacion)
                {
                    // Adds up PuntuacionTotal over every row the procedure returned.
                    puntuacion = puntuacion + Convert.ToInt32(items.PuntuacionTotal);
                }


                // Strictly greater than 250. Example: totals of 100, 90 and 70 give 260, so the
                // institution moves to DELIBERACIÓN; a total of exactly 250 leaves its state
                // unchanged.
                if (puntuacion > 250)
                {
                    institucionPostulante.Estado = "DELIBERACIÓN";
                }

                // The institution is saved whether or not its state changed.
                InstitucionPostulanteRepository.GuardarInstitucionPostulante(institucionPostulante);

            }



            // Saves the row with its stage fields updated.
            EquipoEvaluadorRepository.GuardarEquipoEvaluador(equipo, User.Identity.GetUserId());
            return true;
        }


        /// <summary>
        /// Undoes consensus for institution id. It runs the same user, prize and team checks as
        /// Consensuar, then clears both stage fields, so the next Consensuar starts again at the
        /// first stage.
        /// </summary>
        public bool RevertirConsensuar(int id, int premioID)
        {
            var usuarioActual = User.Identity.GetUserId();
            ApplicationUser user = UsuarioRepository.GetUsuariosById(usuarioActual);
            var usuarioPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == premioID);
            if (usuarioPremio == null)
            {
                return false;
            }

            var equipo = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.InstitucionPostulanteID == id && x.PremioID == premioID && x.Estado == true && x.EquipoID == usuarioPremio.EquipoID);
            if (equipo == null)
            {
                return false;
            }


            // Leaves the institution's Estado unchanged, including any DELIBERACIÓN set on a
            // second stage, and records who reverted and when.
            equipo.AprovacionUsuarioVisita = user.Id;
            equipo.FechaHoraVisita = DateTime.Now;
            equipo.AprobacionVisita = null;
            equipo.FormularioVisita = null;
            EquipoEvaluadorRepository.GuardarEquipoEvaluador(equipo, User.Identity.GetUserId());
            return true;
        }
        private void UpdateEquipoPostulante(int[] selectedPostulantes, List<InstitucionPostulante> postulantesEquipoPremio, List<InstitucionPostulante> institucionPostulantes, EquipoEvaluador equipoToUpdate)
        {
            if (selectedPostulantes == null)
            {
                return;
            }

            var selectedPostulantesHS = new HashSet<int>(selectedPostulantes);
            var asignadasPostulantesHS = new HashSet<int>(postulantesEquipoPremio.Select(c => c.InstitucionPostulanteID));
            foreach (var postulante in institucionPostulantes)
            {
                if (selectedPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                {
                    if (!asignadasPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                    {
                    }
                }
                else
                {
                    if (asignadasPostulantesHS.Contains(postulante.InstitucionPostulanteID))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Here id is an EquipoEvaluadorID. The row is read again after inactivation to get its
        /// PremioID for the redirect, so the repository must still return it by ID.
        /// </summary>
        public ActionResult CambiarEstado(int id)
        {
            EquipoEvaluadorRepository.InactivarEquipoEvaluador(id, User.Identity.GetUserId());

            return RedirectToAction("Index", new { Id = EquipoEvaluadorRepository.GetEquipoEvaluadorById(id).PremioID });
        }

        /// <summary>
        /// Follows row → institution → organismo, and returns the info partial with the organismo
        /// in ViewBag. If any lookup returns null, it redirects to Evaluador/EditarEvaluador with a
        /// message naming the missing ID.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult GetEquipoEvaluadorInfo(int EquipoEvaluadorID, int evaluadorID)
        {
            var redirect = "error";
            var title = "Proceso incompleto";
            // Title and redirect type stay the same for all three failures; only the message text
            // changes to name what was not found.
            var message = "No se pudo encontrar un EquipoEvaluador con el ID: " + EquipoEvaluadorID;

            EquipoEvaluador equipoEvaluador = EquipoEvaluadorRepository.GetEquipoEvaluadorById(EquipoEvaluadorID);
            if (equipoEvaluador == null)
            {

                return RedirectToAction("EditarEvaluador", "Evaluador", new { eID = evaluadorID, mensaje = title, tipo = redirect, texto = message });
            }

            InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(equipoEvaluador.InstitucionPostulanteID);
            if (institucionPostulante == null)
            {
                message = "No se pudo encontrar una Institución con el ID: " + equipoEvaluador.InstitucionPostulanteID;
                return RedirectToAction("EditarEvaluador", "Evaluador", new { eID = evaluadorID, mensaje = title, tipo = redirect, texto = message });

            }

            Organismo organismo = OrganismoRepository.GetInstitucionById(institucionPostulante.InstitucionID);
            if (organismo == null)
            {
                message = "No se pudo encontrar un Organismom con el ID: " + institucionPostulante.InstitucionID;
                return RedirectToAction("EditarEvaluador", "Evaluador", new { eID = evaluadorID, mensaje = title, tipo = redirect, texto = message });

            }

            ViewBag.organismo = organismo;
            return PartialView("_EquipoEvaluadorInfo", equipoEvaluador);
        }

        /// <summary>
        /// Active prizes sorted by description. PremioSeleccionado, when given, sets the
        /// preselected value.
        /// </summary>
        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {
            var premios = from d in PremioRepository.Premio
                              where d.Estado == true
                              orderby d.Descripcion
                              select d;

            // Value field PremioID, text field Descripcion.
            ViewBag.PremioID = new SelectList(premios, "PremioID", "Descripcion", PremioSeleccionado);
        }

        /// <summary>
        /// Groups institutions by name and keeps the first of each group. The same name listed
        /// under several prizes then appears once.
        /// </summary>
        private void InstitucionesPostulantesActivasDropDownList(object InstitucionPostulanteSeleccionada = null)
        {

            var institucionQuery = (from i in InstitucionPostulanteRepository.InstitucionPostulantes
                                    group i by i.InstitucionNombre into i
                                    select i.FirstOrDefault());

            ViewBag.InstitucionPostulanteID = new SelectList(institucionQuery.ToList(), "InstitucionPostulanteID", "InstitucionNombre", InstitucionPostulanteSeleccionada);
        }

        /// <summary>
        /// Loads all active teams ordered by Nombre, then keeps those of premioID in memory. Each
        /// option's text is Nombre and Descripcion joined by a dash, so "A" and "Salud" give
        /// "A-Salud".
        /// </summary>
        private void EquipoDropDownList(int? premioID, object EquipoSeleccionado = null)
        {
            var queryEquipos = from d in EquipoRepository.Equipos
                               where d.Estado == true
                               orderby d.Nombre
                               select d;
            var leyendas = new List<EquipoViewModel>();

            foreach (var item in queryEquipos)
            {
                if (item.PremioID == premioID)
                {
                    EquipoViewModel leyenda = new EquipoViewModel();
                    leyenda.Nombre = item.Nombre + "-" + item.Descripcion;
                    leyenda.EquipoID = item.EquipoID;
                    leyendas.Add(leyenda);
                }
            }
            ViewBag.EquipoID = new SelectList(leyendas, "EquipoID", "Nombre", EquipoSeleccionado);
        }

        /// <summary>
        /// Here id is an EquipoID. It returns JSON: success, a warning when there is nothing to
        /// send, or a warning carrying the exception message.
        /// </summary>
        public ActionResult EnviarNotificacionEvaluadoresPorEquipo(int id)
        {

            List<EquipoEvaluador> equipoevaluadorlista = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID == id && x.Estado == true).ToList();

            bool conteovalidar = false;

            EquipoEvaluadorEmailViewModel eeevm = new EquipoEvaluadorEmailViewModel();

            foreach (EquipoEvaluador equipoevaluador in equipoevaluadorlista)
            {

                // The same team query runs on every pass, so evaluadores ends with that team's
                // evaluators whatever the number of rows.
                List<EvaluadorPremio> evaluadorPremios = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == equipoevaluador.EquipoID).ToList();

                eeevm.evaluadores = evaluadorPremios;

                InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(equipoevaluador.InstitucionPostulanteID);

                // Collects one institution name per active row. These feed the [memorias] list of
                // the email.
                eeevm.ipNombre.Add(institucionPostulante.InstitucionNombre);

                // True only when the team has at least one active row and at least one evaluator.
                // With no active rows the loop never runs and the warning below is returned.
                conteovalidar = eeevm.ipNombre.Count > 0 && eeevm.evaluadores.Count > 0;
            }



            if (conteovalidar)
            {
                // Enviar la notificación por correo electrónico a los evaluadores del equipo

                try
                {
                    // Send failures are caught inside AsignacionEvaluadorEmail. What reaches this
                    // catch are other errors, such as a template file that cannot be read.
                    AsignacionEvaluadorEmail(eeevm);
                }
                catch (Exception ex)
                {
                    Mensajes mensaje = new Mensajes
                    {
                        mensaje = "Hubo un error",
                        texto = "Descripción: " + ex.Message,
                        tipo = "warning"
                    };

                    Console.WriteLine(ex);
                    return Json(mensaje);
                }

                // Indicar que la notificación se envió correctamente
                return Json(new { success = "True" });
            }
            else
            {
                // Avisar que la notificación no se puede enviar todavía
                Mensajes mensaje = new Mensajes
                {
                    mensaje = "Puntuación Sin Generar",
                    texto = "Debe generar la puntuación de los evaluadores, antes de enviar la notificación",
                    tipo = "warning"
                };
                // Returned when the team has no active rows or no evaluators.
                return Json(mensaje);
            }


        }


        /// <summary>
        /// Sends one email per evaluator through a single GMailer, resetting subject, body,
        /// recipient and HTML flag on each pass. Coordinators (IsManager) get the coordinator
        /// template; everyone else gets the evaluator template.
        /// </summary>
        private void AsignacionEvaluadorEmail(EquipoEvaluadorEmailViewModel eeevm)
        {
            string message;

            // Ruta base donde se encuentran las plantillas del correo.
            string baseUrl = Request.PhysicalApplicationPath;
            // Template file chosen per evaluator inside the loop, under the application's physical
            // path.
            var path = "";
            // Este código es para enviar el correo.
            GMailer gmail = new GMailer();
            var mm = new System.Net.Mail.MailMessage();

            // En esta sección el código recorre los evaluadores que pertenecen al equipo, para mandarles el correo electrónico.
            foreach (EvaluadorPremio user in eeevm.evaluadores)
            {

                // En esta sección se verifica si los evaluadores son coordinadores para mandarles una plantilla distinta.
                if (user.IsManager == true)
                {
                    // De esta forma se busca la plantilla que se va a enviar.
                    path = baseUrl + @"Content\EmailTemplates\Inclusion-Equipo-Coordinador.html";
                }
                else
                {
                    // Aquí se especifica cual será la plantilla si el usuario no es coordinador.
                    path = baseUrl + @"Content\EmailTemplates\Inclusion-Equipo-Evaluador.html";
                }

                // En este código el archivo html que se busca, se convierte a string.
                string body = new StreamReader(path).ReadToEnd();

                // En esta sección se aplica la función que reemplaza las palabras [].
                body = replaceTextInEmailTemplate(body, user.Usuario.NombreCompleto(user.Usuario.Nombre, user.Usuario.Apellido), eeevm.ipNombre, eeevm.evaluadores);

                // The same subject goes to every team member.
                gmail.Subject = "Equipo de Evaluadores";
                gmail.Body = body;
                gmail.IsHtml = true;

                // Este código indica hacia dónde se va a mandar el correo.
                gmail.ToEmail = user.Usuario.Email;

                // A failed send is caught here, so the remaining evaluators still get their
                // emails.
                try
                {
                    // Aquí se envía el correo.
                    gmail.Send();

                    // Esta es la variable para enviar un mensaje exitoso.
                    message = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    // Esta es la variable para enviar un mensaje de error, si el envío falló.
                    message = "Mensaje no enviado al postulante. Error:" + ex.Message.ToString();
                }
                // Overwritten on each pass, so only the last evaluator's result stays in TempData.
                TempData["MensajeEmail"] = message;
            }
        }

        // En esta función se realizan los cambios de los valores de la plantilla.
        private string replaceTextInEmailTemplate(string emailBody, string eNombre, List<string> org, List<EvaluadorPremio> evaluadores)
        {
            // Non-greedy bracket matches, such as [nombre], found in the body before any
            // replacement. Tokens other than the three handled below are left untouched.
            Regex rx = new Regex(@"\[(.*?)\]");
            // En esta seccion del código se busca los valores de los que están entre corchetes, en la plantilla.
            foreach (Match match in rx.Matches(emailBody))
            {
                // Declared per match, and assigned only in the branch that uses it.
                string listaMemorias;

                string filasMiembros;

                // De esta forma @match.Value tomaría el valor que está entre los corchetes que definimos en la plantilla.
                switch (match.Value)
                {
                    // Replace swaps every copy of the token at once. A later match of the same
                    // token then finds nothing left and changes nothing.
                    case "[nombre]":
                        emailBody = emailBody.Replace(match.Value, eNombre);
                        break;
                    // Turns each institution name into a list item: the names "A" and "B" give
                    // <li>A</li><li>B</li>.
                    case "[memorias]":
                        listaMemorias = "";
                        foreach (string memorias in org)
                        {
                            listaMemorias = listaMemorias + "<li>" + memorias + "</li>";
                        }
                        emailBody = emailBody.Replace(match.Value, listaMemorias);
                        break;


                    // Builds one table row per team member, with the full name and the role text
                    // taken from IsManager.
                    case "[miembros]":
                        filasMiembros = "";
                        foreach (EvaluadorPremio item in evaluadores)
                        {
                            string rol = "";
                            if (item.IsManager)
                            {
                                rol = "Coordinador del Equipo";
                            }
                            else
                            {
                                rol = "Evaluador";
                            }
                            filasMiembros = filasMiembros + "<tr ><td style='width: 50 %; margin-bottom: 1rem; color: #212529; border: 1px solid #dee2e6;'>" + item.Usuario.NombreCompleto(item.Usuario.Nombre, item.Usuario.Apellido) + "</td>" +
                                "<td style='width: 50 %; margin-bottom: 1rem; color: #212529; border: 1px solid #dee2e6;'>" + rol + "</tr>";
                        }
                        emailBody = emailBody.Replace(match.Value, filasMiembros);
                        break;
                }
            }
            // The template with all three known tokens filled in.
            return emailBody;
        }
        /// <summary>
        /// Runs the scoring procedure for one prize and one institution through the EF context with
        /// Npgsql parameters. The result replaces the Puntuacion list rather than adding to it.
        /// </summary>
        private void sp_CalculoPuntuacion(int premioId, int institucionId)
        {
            NpgsqlParameter param = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter param2 = new NpgsqlParameter("@institucionid", institucionId);
            Puntuacion = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", param, param2).ToList();

        }


    }
}
