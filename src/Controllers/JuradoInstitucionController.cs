/*
 * Manages which jury members (Jurado) review which applicant institutions for a prize, and
 * notifies them by email. Index lists jurors with active assignments. CrearEquipoJurado and the
 * GET EditarEquipoJurado build checkbox lists of institutions in a "DELIBERA" state. The POST
 * EditarEquipoJurado saves the selection, then ActualizarListaUnidadesJurados deactivates whatever
 * the juror no longer holds, along with its score rows. Assignments are soft-deleted through the
 * Estado flag. sp_CalculoPuntuacion writes its result into the Puntuacion field, which
 * CrearEquipoJurado reads right after each call, so the two must run in that order.
 */
#region Using Directives

using Microsoft.Ajax.Utilities;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using Npgsql;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

#endregion

namespace ProyectoCalidad.WebUI.Controllers
{
    public class JuradoInstitucionController : Controller
    {
        #region Fields

        private readonly IJuradoRepository JuradoRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IUsuariosRepository UsuariosRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private readonly IGuiaPostulantePuntuacionPimpRepository GuiaPostulantePuntuacionPimpRepository;
        private readonly ICriteriosRepository CriterioRepository;
        /// <summary>
        /// Context used only to run the raw scoring query in sp_CalculoPuntuacion; every other data
        /// access goes through the injected repositories.
        /// </summary>
        private EFDbContext db = new EFDbContext();
        /// <summary>
        /// Holds the rows from the most recent sp_CalculoPuntuacion call; each call replaces the
        /// list, so it only describes the last institution scored.
        /// </summary>
        private List<sp_CalculoPuntuacion> Puntuacion = new List<sp_CalculoPuntuacion>();
        #endregion

        #region Constructor

        public JuradoInstitucionController(IJuradoRepository juradoRepository,
                                  IUsuariosRepository usuariosRepository, IPremioRepository premioRepository,
                                  IEquipoEvaluadorRepository equipoEvaluadorRepository,
                                  IJuradoInstitucionRepository juradoInstitucionRepository,
                                  IGuiaPostulantePuntuacionPimpRepository guiaPostulantePuntuacionPimpRepository,
                                  ICriteriosRepository criterioRepository,
                                  IInstitucionPostulanteRepository institucionPostulanteRepository)
        {
            JuradoRepository = juradoRepository;
            UsuariosRepository = usuariosRepository;
            PremioRepository = premioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            JuradoInstitucionRepository = juradoInstitucionRepository;
            this.EquipoEvaluadorRepository = equipoEvaluadorRepository;
            this.GuiaPostulantePuntuacionPimpRepository = guiaPostulantePuntuacionPimpRepository;
            this.CriterioRepository = criterioRepository;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Builds one JuradoViewModel per active juror of the prize who has at least one active
        /// assignment in that prize.
        /// </summary>
        public ActionResult Index(string userID, string siglas, int premioID)
        {

            var todosLosJurados = JuradoRepository.Jurado.Where(x => x.Estado && x.PremioID == premioID).ToList();
            // AsEnumerable moves the filter into memory so DistinctBy can keep one assignment row
            // per juror; the result is used only to test whether a juror has any assignment.
            var listaJuradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion
                                      .AsEnumerable()
                                      .Where(x => x.Estado && x.PremioID == premioID)
                                      .DistinctBy(x => x.JuradoID)
                                      .ToList();

           
            var equipos = todosLosJurados
                        .Where(x => listaJuradoInstitucion
                        .Any(a => a.JuradoID.Equals(x.JuradoID)))
                        .ToList();

            List<JuradoViewModel> result = new List<JuradoViewModel>();

            foreach (var item in equipos)
            {
                var equipolist = new JuradoViewModel();
                equipolist.Jurados = item;
                // Institutions are loaded per juror from all of that juror's active assignments,
                // with no prize filter. The Select runs in memory after ToList and copies only the
                // ID, prize and name into fresh InstitucionPostulante objects.
                equipolist.InstitucionesPostulantes =
                    JuradoInstitucionRepository.JuradoInstitucion
                    .Where(x => x.JuradoID == item.JuradoID 
                    && x.Estado)
                    .ToList()
                    .Select(x => new InstitucionPostulante
                    {
                        InstitucionPostulanteID = x.InstitucionPostulanteID,
                        PremioID = x.PremioID,
                        InstitucionNombre = x.InstitucionPostulante.InstitucionNombre
                    }).ToList();

                result.Add(equipolist);
            }

            var jurados = JuradoInstitucionRepository.JuradoInstitucion
                                                .Where(x => x.Estado)
                                                .ToList();
            // Fills ViewBag.InstitucionPostulanteID for the view's dropdown.
            InstitucionesPostulantesActivasDropDownList();

            return View(result);
        }

        /// <summary>
        /// Offers a juror the institutions of their prize that are in a "DELIBERA" state, score
        /// above 250 and are not yet actively assigned to any juror.
        /// </summary>
        public ActionResult CrearEquipoJurado(int id)
        {

            PremiosActivosDropDownList();
            InstitucionesPostulantesActivasDropDownList();

            var jurado = JuradoRepository.GetJuradoById(id);
            
            if (jurado == null)
            {
                // An unknown juror ID sends the user to Jurado/SinAsignacion with premioID 0 and
                // an error message, rather than failing further down on jurado.PremioID.
                return RedirectToAction("SinAsignacion", "Jurado",new { premioID = 0,
                    mensaje="Jurado no encontrado",
                    texto="El usuario del tipo jurado con el ID:"+id,
                    tipo="error"});
            }

            // Collects every active assignment across all jurors and prizes, so an institution
            // already held by anyone is dropped from the offer below.
            var institucionesAsignadas = JuradoInstitucionRepository.JuradoInstitucion
                                        .Where(x => x.Estado)
                                        .Select(x => x.InstitucionPostulanteID)
                                        .ToArray();

            var instituciones = InstitucionPostulanteRepository
                            .InstitucionPostulantes
                            .Where(x => x.PremioID == jurado.PremioID)
                            .Where(x => x.Estado.Contains("DELIBERA"))
                            .OrderBy(a => a.InstitucionNombre)
                            .ToList();

            var institucionesPap = new List<InstitucionPostulante>();

            foreach (var item in instituciones)
            {
                // Refreshes the shared Puntuacion list for this institution; the inner loop must
                // read it before the next iteration overwrites it.
                sp_CalculoPuntuacion(item.PremioID, item.InstitucionPostulanteID);

                foreach (var p in Puntuacion)
                {
                    // The sum covers every returned row. The All check stops duplicates by
                    // comparing against the row's institution ID. Example: rows of 120 and 140 sum
                    // to 260, so the item is added on the first row and skipped on the second. If
                    // the totals are fractional, Convert.ToInt32 rounds the sum, so 250.4 becomes
                    // 250 and fails. If the query returns no rows, the inner loop never runs and
                    // the institution is left out.
                    if (Convert.ToInt32(Puntuacion.Sum(x => x.PuntuacionTotal)) > 250 &&
                        institucionesPap.All(x => !(x.InstitucionPostulanteID == p.InstitucionPostulanteID)))
                    {
                        institucionesPap.Add(item);
                    }
                }
            };

            institucionesPap.RemoveAll((x)=>institucionesAsignadas.Contains(x.InstitucionPostulanteID));

            var listaEquipos = new EquiposListViewModel
            {
                Postulantes = institucionesPap,
                Estado = true,
                PremioID = jurado.PremioID,
                JuradoID = jurado.JuradoID,
                Jurado = jurado
            };

            ViewBag.Title = "Asignar Institución";

            // Reuses the EditarEquipoJurado view, so the POST action of that view saves the chosen
            // institutions.
            return View("EditarEquipoJurado", listaEquipos);
        }

        /// <summary>
        /// Emails a juror the names of the institutions actively assigned to them and answers with
        /// JSON for a client-side call.
        /// </summary>
        public ActionResult EnviarNotificacionJuradosAsignados(int id)
        {
            var juradoestado = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.JuradoID == id && x.Estado).ToList();

            var jurado = JuradoRepository.GetJuradoById(id);
            // AsEnumerable loads all institutions and filters them in memory against the juror's
            // assignment list, because that list is a local collection.
            var instituciones =  InstitucionPostulanteRepository
                            .InstitucionPostulantes.AsEnumerable()
                            .Where(x => juradoestado.Any(a=>a.InstitucionPostulanteID.Equals(x.InstitucionPostulanteID)))
                            .ToList();  

            var ajem = new AsignacionJuradoToEmailModel
            {
                Jurado = jurado,
                ListaInstituciones = instituciones
            };

            try
            {
                AsignacionJuradoEmail(ajem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                var error = new Mensajes
                {
                    mensaje = "Hubo un error",
                    texto = "Descripción: " + ex.Message,
                    tipo = "warning"
                };
                // Any failure from either email send ends here. The message goes back as a
                // "warning" payload, and AllowGet lets the JSON be returned to a GET request.
                return Json(error, JsonRequestBehavior.AllowGet);
            }

            return Json(new { result = "True" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Shows the edit form for one juror, with their current institutions pre-selected.
        /// </summary>
        [HttpGet]
        public ActionResult EditarEquipoJurado(int id)
        {
            var jurado = JuradoRepository.GetJuradoById(id);


            // The IDs of the juror's own active assignments become the model's
            // InstitucionPostulanteID array, which marks those options as selected.
            var institucionesjurado = JuradoInstitucionRepository.JuradoInstitucion
                                         .Where(x => x.JuradoID == id && x.Estado)
                                         .ToList()
                                         .Select(e => e.InstitucionPostulanteID)
                                         .ToArray();

            // Institutions actively held by other jurors; they are removed below so two jurors
            // cannot be offered the same institution.
            var institucionesOtrosEquipos = JuradoInstitucionRepository.JuradoInstitucion
                                         .Where(x => x.JuradoID != id && x.Estado)
                                         .Select(x => x.InstitucionPostulanteID)
                                         .ToArray();


            PremiosActivosDropDownList(jurado.PremioID);
            // The selected value is the juror's UsuarioId, which matches the Id value field of the
            // EquipoID list.
            JuradoInstitucionDropDownList(jurado.UsuarioId);

            // Unlike CrearEquipoJurado, no score threshold applies here. The juror's own
            // institutions stay in the list because only other jurors' assignments are removed.
            var instituciones = InstitucionPostulanteRepository
                            .InstitucionPostulantes
                            .Where(x => x.PremioID == jurado.PremioID)
                            .Where(x => x.Estado.Contains("DELIBERA"))
                            .OrderBy(a => a.InstitucionNombre)
                            .ToList();

            instituciones.RemoveAll((x) => institucionesOtrosEquipos.Contains(x.InstitucionPostulanteID));


            var listaEquipos = new EquiposListViewModel
            {
                Postulantes = instituciones,
                InstitucionPostulanteID = institucionesjurado,
                EquipoDescripcion = jurado.Usuario.NombreCompleto(jurado.Usuario.Nombre, jurado.Usuario.Apellido),
                Estado = jurado.Estado,
                Premio = jurado.Premio,
                PremioID = jurado.PremioID,
                Jurado = jurado,
                JuradoID = jurado.JuradoID
            };

            ViewBag.Title = "Reasignar Memorias";
            return View(listaEquipos);
        }

        /// <summary>
        /// Saves the juror's checked institutions: it creates rows for new picks, keeps existing
        /// ones, and deactivates the rest through ActualizarListaUnidadesJurados.
        /// </summary>
        [HttpPost]
        public ActionResult EditarEquipoJurado(EquiposListViewModel model, 
                                                        int[] ListaPostulantes)
        {
            var userID = User.Identity.GetUserId();
            var juradoID = model.JuradoID;


            List<JuradoInstitucion> JuradoInstitucions = new List<JuradoInstitucion>();
            List<JuradoInstitucion> JuradoInstLista = new List<JuradoInstitucion>();

            // A null array means no values were posted. Passing an empty list deactivates every
            // active assignment of this juror and its score rows.
            if (ListaPostulantes == null)
            {
                var listaActualizada = new List<JuradoInstitucion>();
                try
                {
                    ActualizarListaUnidadesJurados(listaActualizada, juradoID, userID);

                    return RedirectToAction("Index", 
                                        new { userID = userID,
                                              premioID = model.PremioID,
                                              mensaje = "Lista actualizada", texto = "", 
                                              tipo = "success" });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return RedirectToAction("ErrorPage", "Home", new { ex = ex.Message });
                }
            }
            else
            { 
                if (ListaPostulantes.Length == 0)
                {
                    return RedirectToAction("ErrorPage", "Home", new { ex = "No seleccionó nada en la lista" });
                }

                var listaActualizada = new List<JuradoInstitucion>();

                foreach (var ip in ListaPostulantes)
                {

                    // Looks for an active assignment of this institution held by any juror, not
                    // only this one. If one exists, that row is kept as is rather than duplicated.
                    var JuradoInst = JuradoInstitucionRepository.JuradoInstitucion
                                                                .FirstOrDefault(x => x.InstitucionPostulanteID == ip 
                                                                && x.Estado);

                    if (JuradoInst == null)
                    {
                        JuradoInstitucion nuevoJuradoInstitucion = new JuradoInstitucion();
                        nuevoJuradoInstitucion.UsuarioCreador = userID;
                        nuevoJuradoInstitucion.Descripcion = "";
                        nuevoJuradoInstitucion.FechaModificacion = DateTime.Now;
                        nuevoJuradoInstitucion.InstitucionPostulanteID = ip;
                        nuevoJuradoInstitucion.Estado = true;
                        nuevoJuradoInstitucion.JuradoID = model.JuradoID;
                        // Without a prize in the model, PremioID keeps its default value.
                        if (model.PremioID.HasValue)
                        {
                            nuevoJuradoInstitucion.PremioID = model.PremioID.Value;
                        }

                        try
                        {
                            JuradoInstitucionRepository.GuardarEquipoJuradoLogger(nuevoJuradoInstitucion, userID, "JuradoInstitucion", "JuradoInstitucionID");
                            listaActualizada.Add(nuevoJuradoInstitucion);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            // If a save fails, rows already saved earlier in this loop stay saved,
                            // and the deactivation step below does not run.
                            return RedirectToAction("ErrorPage", "Home", new { ex = ex.Message });
                        }
                    }
                    else
                    {
                        listaActualizada.Add(JuradoInst);                        
                    }

                }

                // Runs outside any try block, so an exception here propagates out of the action.
                ActualizarListaUnidadesJurados(listaActualizada, juradoID, userID);               
                 
                return RedirectToAction("Index", 
                                        new { userID = userID, 
                                              premioID = model.PremioID, 
                                              mensaje = "Asignación Exitosa", 
                                              texto = "",
                                              tipo = "success" });
            }
        }

        #endregion

        #region method

        /// <summary>
        /// Creates an empty score record (all eight criterion scores zero) for each of the juror's
        /// active assignments whose institution has no active score record yet. It returns false if
        /// an assignment or its institution cannot be found, and true otherwise, including when the
        /// juror has no assignments.
        /// </summary>
        public bool GenerarDatosPuntuacion(int juradoID)
        {

            var jurado = JuradoRepository.GetJuradoById(juradoID);
            var juradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion
                                                                .Where(e => e.JuradoID == juradoID &&
                                                                    e.Estado).ToList();

            foreach (var juradoInstitucionItem in juradoInstitucion)
            {

                if (juradoInstitucionItem == null)
                {
                    return false;
                }

                var memoria = InstitucionPostulanteRepository.GetInstitucionPostulanteById(juradoInstitucionItem.InstitucionPostulanteID);
                if (memoria == null)
                {
                    return false;
                }

                // The criteria come from the guide of the outer loop's institution, and only
                // active criteria are used.
                var criterios = CriterioRepository.Criterios
                                    .Where(x => x.GuiaID == memoria.PremioGuia.GuiaID && x.Estado)
                                    .ToList();

                // The inner loop walks every assignment of the juror again, so the first outer
                // pass already applies the outer item's criteria to all of them. The null check
                // counts active score rows for the institution from any juror.
                foreach (var item in juradoInstitucion)
                {
                    var juradoPuntuacion = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones
                                                                .FirstOrDefault(x => x.InstitucionPostulanteID == item.InstitucionPostulanteID
                                                                && x.Estado);
                    if (juradoPuntuacion == null)
                    {
                        List<ComentariosJuradoModel> lstPuntuaciones = new List<ComentariosJuradoModel>();
                        string comments = "";
                        // Builds one comment entry per criterion and re-serializes the growing
                        // list after each add, so comments ends as the JSON of the full list. With
                        // no criteria it stays "".
                        foreach (var comentario in criterios.Select(criterio => new ComentariosJuradoModel
                        {
                            CriterioID = criterio.CriterioID,
                            InstitucionPostulanteID = item.InstitucionPostulanteID,
                            JuradoID = item.JuradoID,
                        }))
                        {
                            lstPuntuaciones.Add(comentario);
                            comments = JsonConvert.SerializeObject(lstPuntuaciones);
                        }


                        GuiaPostulantePuntuacionPimp guiaPostulantePuntuacionPimp = new GuiaPostulantePuntuacionPimp
                        {
                            InstitucionPostulanteID = item.InstitucionPostulanteID,
                            JuradoInstitucionID = item.JuradoInstitucionID,
                            CriterioID = 46,
                            Estado = true,
                            PuntuacionCriterioCinco = 0,
                            PuntuacionCriterioUno = 0,
                            PuntuacionCriterioDos = 0,
                            PuntuacionCriterioTres = 0,
                            PuntuacionCriterioCuatro = 0,
                            PuntuacionCriterioSeis = 0,
                            PuntuacionCriterioSiete = 0,
                            PuntuacionCriterioOcho = 0,
                            UltimaActualizacion = DateTime.Today,
                            ComentarioJurado = comments
                        };

                        // Saved under the juror's own UsuarioId rather than the logged-in user.
                        GuiaPostulantePuntuacionPimpRepository.GuardarJuradoPimpPuntuacion(guiaPostulantePuntuacionPimp, jurado.UsuarioId);

                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Active prizes ordered by description go into ViewBag.PremioID; the optional argument
        /// preselects a PremioID value.
        /// </summary>
        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {
            var premiosActivosLista = PremioRepository.Premio
                                         .Where(a => a.Estado)
                                         .OrderBy(a => a.Descripcion);
            ViewBag.PremioID = new SelectList(premiosActivosLista, "PremioID",
                                                    "Descripcion",
                                                    PremioSeleccionado);
        }

        /// <summary>
        /// Lists active jurors ordered by first name, shown as "Nombre-Apellido" and valued by
        /// UsuarioId, in ViewBag.EquipoID.
        /// </summary>
        private void JuradoInstitucionDropDownList(object JuradoInstitucionSeleccionado = null)
        {
            var jurados = JuradoRepository.Jurado
                          .Where(a => a.Estado)
                          .OrderBy(a => a.Usuario.Nombre);

            var equipolista = new List<UsuarioViewModel>();

            foreach (var a in jurados.ToList())
            {
                var equipo = new UsuarioViewModel();
                equipo.Nombre = a.Usuario.Nombre + "-" + a.Usuario.Apellido;
                equipo.Id = a.UsuarioId;
                equipolista.Add(equipo);
            }

            ViewBag.EquipoID = new SelectList(equipolista, "Id",
                                                     "Nombre",
                                                     JuradoInstitucionSeleccionado);
        }

        /// <summary>
        /// Groups all institutions by name and keeps the first of each group, so duplicate names
        /// show once, carrying one of their IDs.
        /// </summary>
        private void InstitucionesPostulantesActivasDropDownList(object InstitucionPostulanteSeleccionada = null)
        {
            var institucionesPostulantes = InstitucionPostulanteRepository.InstitucionPostulantes
                .GroupBy(i => i.InstitucionNombre)
                .Select(i => i.FirstOrDefault()).ToList();
                                             
            ViewBag.InstitucionPostulanteID = new SelectList(institucionesPostulantes, "InstitucionPostulanteID",
                "InstitucionNombre",
                InstitucionPostulanteSeleccionada);
        }

        /// <summary>
        /// Deactivates each active assignment of the juror that is missing from listaActualizada,
        /// then deactivates every active score record of that institution from any juror.
        /// </summary>
        private void ActualizarListaUnidadesJurados(List<JuradoInstitucion> listaActualizada, int juradoID, string userId)
        {

            // Except uses JuradoInstitucion's default equality, so a row is kept only if it
            // compares equal to an element of listaActualizada.
            var juradosPara_Desactivar = JuradoInstitucionRepository.JuradoInstitucion
                                .Where(x => x.JuradoID == juradoID && x.Estado)
                                .ToList().Except(listaActualizada).ToList();

            foreach (JuradoInstitucion item in juradosPara_Desactivar)
            {
                item.Estado = false;
                // Each change is written through the logging save, with the table and key names
                // passed as strings.
                JuradoInstitucionRepository.GuardarEquipoJuradoLogger(item, userId, "JuradoInstitucion", "JuradoInstitucionID");

                var puntuacionJurados = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones
                                .Where(x => x.InstitucionPostulanteID == item.InstitucionPostulanteID
                                && x.Estado).ToList();

                foreach (var x in puntuacionJurados)
                {
                    x.Estado = false;
                    GuiaPostulantePuntuacionPimpRepository.GuardarJuradoPimpPuntuacion(x, userId);
                }
            }
        }
        /// <summary>
        /// Runs the scoring procedure for one prize and institution and stores the rows in
        /// Puntuacion instead of returning them.
        /// </summary>
        private void sp_CalculoPuntuacion(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalculoPuntuacion>("sp_CalculoPuntuacion");
            NpgsqlParameter sql_PremioId = new NpgsqlParameter("@premioID", premioId);
            NpgsqlParameter sql_InstitucionId = new NpgsqlParameter("@institucionid", institucionId);

            // ToList executes the query immediately, so Puntuacion holds materialized rows before
            // the caller reads it.
            Puntuacion = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", sql_PremioId, sql_InstitucionId).ToList();

        }


        #endregion

        #region Functions

        /// <summary>
        /// Sends the same HTML body twice: first to the juror, then to a prize-type mailbox from
        /// appSettings.
        /// </summary>
        private void AsignacionJuradoEmail(AsignacionJuradoToEmailModel ajem)
        {
            var path = Request.PhysicalApplicationPath;
            // The template file is read from Content\EmailTemplates under the application's
            // physical path.
            string htmlBody = new StreamReader(path + "Content\\EmailTemplates\\PNC-asignacion-memoria-miembro-jurado.html").ReadToEnd();
            htmlBody = ReplaceTextInEmailTemplate(htmlBody, ajem.Jurado.Usuario.NombreCompleto(ajem.Jurado.Usuario.Nombre,
                 ajem.Jurado.Usuario.Apellido),
                 ajem.ListaInstituciones.Select(x => x.InstitucionNombre).ToList());


            string message;

            GMailer mailer = new GMailer();
            MailMessage mailMessage = new MailMessage();
            mailer.Subject = "Asignación de memoria(s)";
            mailer.Body = htmlBody;
            mailer.IsHtml = true;
            mailer.ToEmail = ajem.Jurado.Usuario.Email;
            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception e) { message = "Mensaje no enviado al postulante. Error:" + e.Message; TempData["MensajeEmail"] = message; throw; }

            TempData["MensajeEmail"] = message;

            mailer.Subject = "Memoria asignada a un jurado";
            mailer.Body = htmlBody;
            mailer.IsHtml = true;

            // Only the "PNC" and "PIMP" acronyms switch the recipient. For any other acronym,
            // ToEmail keeps the juror's address from the first send.
            if (ajem.Jurado.Premio.TipoPremio.Siglas == "PNC")
            {
                mailer.ToEmail = ConfigurationManager.AppSettings["mailAccount"].ToString();
            }
            if (ajem.Jurado.Premio.TipoPremio.Siglas == "PIMP")
            {
                mailer.ToEmail = ConfigurationManager.AppSettings["PIMPmailAccount"].ToString();
            }

            try
            {
                mailer.Send();
                message = "Mensaje enviado al postulante";
            }
            catch (Exception e) { message = "Mensaje no enviado al postulante. Error:" + e.Message; TempData["MensajeEmail"] = message; throw; }

            TempData["MensajeEmail"] = message;

        }

        /// <summary>
        /// Replaces bracketed tokens in the template. "[nombre]" becomes the juror's name, and
        /// "[memorias]" becomes one &lt;li&gt; per institution; any other bracketed token is left
        /// untouched.
        /// </summary>
        private string ReplaceTextInEmailTemplate(string emailBody, string eNombre, List<string> org)
        {
            // The lazy pattern stops at the first closing bracket, so "[a] x [b]" yields the two
            // matches "[a]" and "[b]".
            Regex regex = new Regex(@"\[(.*?)\]");

            // Matches are taken from the original string. Reassigning emailBody does not change
            // them, and because Replace swaps every occurrence, a repeated token is fully handled
            // on its first match.
            foreach (Match match in regex.Matches(emailBody))
            {
                switch (match.Value)
                {
                    case "[nombre]":
                        emailBody = emailBody.Replace(match.Value, eNombre);
                        break;
                    case "[memorias]":
                        string lista = "";
                        foreach (var item in org)
                        {
                            // Example: org ["A","B"] produces "<li>A</li><li>B</li>", and an empty
                            // org replaces the token with "".
                            lista = lista + "<li>" + item + "</li>"; ;
                        }
                        emailBody = emailBody.Replace(match.Value, lista);
                        break;

                }
            }

            return emailBody;
        }

        #endregion
    }
}
