/*
 * MVC controller for managing the evaluators assigned to an award. It lists and accepts or rejects
 * applicants, links evaluators to teams and removes them, deactivates them, and creates the empty
 * score rows each team evaluator must later fill in. Data comes from the injected repositories.
 * Saves receive the signed-in user's ID from User.Identity.GetUserId(), and one removal step calls
 * a PostgreSQL stored procedure directly through Npgsql. Status messages travel between actions as
 * tipo/mensaje/texto query values, which target actions wrap in a Mensajes object for the view.
 * Email results are left in TempData["MensajeEmail"].
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.SqlServer;
using Npgsql;
using NpgsqlTypes;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using ProyectoCalidad.WebUI.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Configuration;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Applied at class level, so every action here requires an authenticated user; that is what
    /// makes User.Identity.GetUserId() meaningful in the save calls.
    /// </summary>
    [Authorize]
    public class EvaluadorController : Controller
    {

        private IUsuariosRepository UsuarioRepository;
        private IEvaluadorPremioRepository EvaluadorPremioRepository;
        private IPremioRepository PremioRepository;
        private IEquiposRepository EquipoRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private ISubCriterioRepository SubcriterioRepository;
        private IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        private IGuiaPostulantesRepository GuiaPostulanteRepository;
        private readonly IEquiposRepository _equipos;
        /// <summary>
        /// Two IEquiposRepository instances are injected and kept apart: the GET EditarEvaluador
        /// reads teams through _equipos, and every other action uses EquipoRepository.
        /// </summary>
        public EvaluadorController(IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IPremioRepository premioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IInstitucionPostulanteRepository institucionPostulanteRepository, ISubCriterioRepository subcriterioRepository, IGuiaPostulantesRepository guiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, IEquiposRepository equipos)
        {
            UsuarioRepository = usuarioRepository;
            EvaluadorPremioRepository = evaluadorPremioRepository;
            PremioRepository = premioRepository;
            EquipoRepository = equipoRepository;
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            SubcriterioRepository = subcriterioRepository;
            GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
            GuiaPostulanteRepository = guiaPostulanteRepository;
            _equipos = equipos;
        }

         

        public ActionResult Index(int ID)
        {
            // Only active evaluators who already have a team (EquipoID not null) are listed; the
            // unassigned ones are shown by EvaluadoresSinAginacion.
            var evaluadorPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(p => p.PremioID == ID && p.IsActive && p.EquipoID != null).ToList();
            // The full team list, unfiltered by award, goes to the view, presumably so it can
            // resolve each evaluator's EquipoID to a team.
            List<Equipos> equipos = EquipoRepository.Equipos.ToList();
            ViewBag.premioid = ID;
            ViewBag.equipos = equipos;
            return View(evaluadorPremio);
        }


        [HttpGet]
        public ActionResult Aspirantes(int? PremioID , string tipo,string mensaje,string texto)
        {
            // Applicants are filtered only by the Aspirante flag, not by PremioID; the award ID is
            // just carried to the view through ViewBag.
            var list = UsuarioRepository.Usuarios.Where(x => x.Aspirante == true).ToList();

            ViewBag.premioID = PremioID;
            
            Mensajes data = new Mensajes();
            data.tipo = tipo;
            data.mensaje = mensaje;
            data.texto = texto;
            ViewBag.mensaje = data;

            return View(list);
        }
        /// <summary>
        /// The id here is an EquipoEvaluadorID (a team-evaluator assignment row), not an EquipoID.
        /// </summary>
        public ActionResult IndexPorEquipo(int id)
        {
            // Left as an unexecuted query: Count() runs one database query and the view enumerates
            // it again in a second.
            var evaluadorespremio = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(e => e.EquipoEvaluadorID == id);
            var count = evaluadorespremio.Count();
             
            // The id is expected to match an existing row, since Descripcion is read from the
            // result without a null check.
            var equipoevaluador = EquipoEvaluadorRepository.EquipoEvaluador.FirstOrDefault(x => x.EquipoEvaluadorID == id);
            EvaluadorViewModel model = new EvaluadorViewModel {
                Cantidad = count,
                Descripcion = equipoevaluador.Descripcion
            }; 
            ViewBag.model = model;
            ViewBag.equipoEvaluador = equipoevaluador;
            return View(evaluadorespremio);
        }


        /// <summary>
        /// Creates zeroed score rows. For each assignment of the team, it finds the institution's
        /// guide subcriteria and gives every evaluator of the team one row per subcriterion.
        /// Returns false as soon as an institution or guide cannot be found; rows saved for earlier
        /// assignments in the loop stay saved.
        /// </summary>
        public bool GenerarGuiaPuntuacion(int equipoID)
        { 
            // Loaded once, outside the loop, because every assignment of the team gets rows for
            // the same set of evaluators.
            var evaluadorespremio = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x=>x.EquipoID==equipoID).ToList();
            var asignaciones =  EquipoEvaluadorRepository.EquipoEvaluador.Where(e => e.EquipoID == equipoID ).ToList();
            foreach (var asignacion in asignaciones)
            {
                if(asignaciones == null) {
                    //error
                    return false;
                }
                //obtener institucionpostulante
                var ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(asignacion.InstitucionPostulanteID);
                if (ip == null)
                {
                    //error
                    return false;
                }
                // Checks that the guide linked to the institution's award guide
                // (ip.PremioGuia.GuiaID) has at least one answer row. When none match,
                // FirstOrDefault on an int gives 0, which is read as "no guide".
                var guiaID = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.GuiaID == ip.PremioGuia.GuiaID).Select(x => x.GuiaID).FirstOrDefault();
                if (guiaID == 0)
                    return false;
                //obtener subcriterios
                var query = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == asignacion.InstitucionPostulanteID && x.GuiaID == guiaID );
                // An institution with no guide answers yields no subcriteria, so it is skipped
                // instead of failing the whole run.
                if (!query.Any())
                {
                    continue;
                }
               // Grouping by SubCriterioID gives each subcriterion once even if the institution
               // has several answer rows for it. For example, answers with subcriteria 4, 4, 7
               // give rows for 4 and 7 only.
               var subcriterios = query                    
                    .GroupBy(x => new { x.SubCriterioID})                    
                     .Select(a => new
                     {
                         SubCriterioID = a.Key.SubCriterioID

                     }).ToList();
                //ver si estan en la guia patuacion
                
                foreach (var item in evaluadorespremio)
                {
                    // The duplicate guard is per evaluator and institution. An evaluator who
                    // already has any active score row for this institution gets no new rows, even
                    // if some subcriteria lack one.
                    if(GuiaPostulantePuntuacionRepository.GuiaPostulantePuntuacion.FirstOrDefault(x => x.EvaluadorID == item.EvaluadorPremioID && x.InstitucionPostulanteID == ip.InstitucionPostulanteID && x.Estado == true) == null)
                    {
                        foreach (var subcriterio in subcriterios)
                        {
                            // All four scores start at 0 with an empty comment. The evaluator's
                            // name is copied onto the row from the Usuario navigation property.
                            GuiaPostulantePuntuacion model = new GuiaPostulantePuntuacion()
                            {
                                PuntuacionP = 0,
                                PuntuacionD = 0,
                                PuntuacionC = 0,
                                PuntuacionA = 0,
                                Comentario = "",
                                FechaHora = DateTime.Now,
                                EquipoEvaluadorID = item.EquipoEvaluadorID,
                                EvaluadorID = item.EvaluadorPremioID,
                                SubCriterioID = subcriterio.SubCriterioID,
                                NombreEvaluador = item.Usuario.NombreCompleto(item.Usuario.Nombre, item.Usuario.Apellido),
                                InstitucionPostulanteID = ip.InstitucionPostulanteID,
                                EquipoID = item.EquipoID,
                                Estado = true
                            };
                            GuiaPostulantePuntuacionRepository.GuardarGuiaPostulantePuntuacion(model, User.Identity.GetUserId());
                        }
                       
                    }
                }
            }
            return true;
        }
        [HttpGet]
        [Authorize]
        public ActionResult GetEvaluadorInfo(int id)
        {
            // Serialized by hand with PreserveReferencesHandling.Objects so that circular
            // navigation properties become $id/$ref pairs instead of looping. Json() then
            // serializes that string again, so the client receives a JSON string whose content
            // must be parsed a second time.
            var item = JsonConvert.SerializeObject(EvaluadorPremioRepository.GetEvaluadorPremioById(id), Formatting.Indented,
                  new JsonSerializerSettings()
                  {
                      PreserveReferencesHandling = PreserveReferencesHandling.Objects
                  });
            return Json(item, JsonRequestBehavior.AllowGet);
        }
        [HttpGet]
        public bool RemoverDatosEvaluadorFromEquipoAndGuiaPostulante(int id,int eeid)
        { 
            // quitar de equipoevaluador
            var evaluador = EvaluadorPremioRepository.GetEvaluadorPremioById(id);
            // The assignment row is matched on both the evaluator's award and eeid, so an eeid
            // from another award yields null and the unlink step is skipped.
            var equipoEvaluador = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.PremioID == evaluador.PremioID).FirstOrDefault(a=>a.EquipoEvaluadorID==eeid);
            if (equipoEvaluador != null)
            {
                // EquipoID is cleared only if the evaluator is still on the team of that
                // assignment. A failed save returns before the stored procedure runs, so scores
                // are not deleted for an evaluator who is still linked.
                if (evaluador.EquipoID == equipoEvaluador.EquipoID)
                {
                    
                    evaluador.EquipoID = null;
                    try
                    {
                        EvaluadorPremioRepository.GuardarEvaluadorPremio(evaluador, User.Identity.GetUserId());
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
            }
            //eliminar en guiapostulantepuntuacion
            try
            {

                // This step runs outside the repositories, over a direct connection built from the
                // "EFDbContext" connection string; it runs even when no assignment row matched
                // above.
                using (NpgsqlConnection con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["EFDbContext"].ConnectionString))
                {

                    using (NpgsqlCommand cmd = new NpgsqlCommand("dbo.sp_RemoverEvaluadorGuiaPostulantesPuntuacion", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@evaluadorId", NpgsqlDbType.Integer).Value = id ;
                        // eeid is passed under the parameter name @equipoId.
                        cmd.Parameters.Add("@equipoId", NpgsqlDbType.Integer).Value = eeid ;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }


        }

        public ActionResult EvaluadoresSinAginacion(int? ID, string m, string t, string h)
        { 
            // The counterpart of Index: active evaluators of the award that have no team yet. The
            // m, t and h arguments are the message type, title and text passed by redirects.
            var evaluadorPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoID == null && x.IsActive == true && x.PremioID == ID).ToList();

            Mensajes data = new Mensajes(); data.mensaje = m; data.texto = h; data.tipo = t;
            ViewBag.mensaje = data;
            ViewBag.premio = ID;
            return View(evaluadorPremio);
        }
        
        public ActionResult rolEvaluador(string id)
        {
            // Takes the first evaluator-award row of the user across all awards; the partial view
            // receives null if the user has none.
            var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == id);
            return PartialView("_rolEvaluador", evaluador);
        }

        public ActionResult EvaluadoresExternos()
        {
            var list = UsuarioRepository.Usuarios.Where(x => x.Role == "EVALUADOR-EXTERNO" || x.Role == "COORDINADOR-EVALUADOR-EXTERNO").ToList();
            return View(list);
        }

        /// <summary>
        /// Role decides the query: internal and external evaluators each use their own repository
        /// lookup. Any other role, including COORDINADOR-EVALUADOR-EXTERNO, is redirected to
        /// "Inactivo".
        /// </summary>
        public ActionResult PremioEvaluador(string UsuarioID)
        {
            var user = UsuarioRepository.GetUsuariosById(UsuarioID);
            List<Premio> premios = new List<Premio>();
            switch (user.Role)
            {
                case "EVALUADOR-INTERNO":
                    premios = EvaluadorPremioRepository.EvaluadoresInternosPremio(UsuarioID);
                    Dispose();
                    break;
                case "EVALUADOR-EXTERNO":
                    premios = EvaluadorPremioRepository.EvaluadoresExternosPremio(UsuarioID);
                    Dispose();
                    break;
                default:
                    return RedirectToAction("Inactivo");
            }

            return View(premios);
        }

        public ActionResult AgregarEquipoEvaluador(int ID)
        {
            // The ID becomes the route value of Index, so the team list for that award is shown
            // again.
            return RedirectToAction("Index", new { ID });
        }

        /// <summary>
        /// The equipoID argument is compared with EquipoEvaluadorID. The users list is built in the
        /// same order as the evaluator rows, one repository lookup per row.
        /// </summary>
        public ActionResult EquipoPostulaciones(int equipoID)
        {
            var evaluadorPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.EquipoEvaluadorID == equipoID).ToList();
            List<ApplicationUser> integrantes = new List<ApplicationUser>();
            foreach (var item in evaluadorPremio)
            {
                var user = UsuarioRepository.GetUsuariosById(item.UsuarioID);
                integrantes.Add(user);
            }
            ViewBag.integrantes = integrantes;
            return View(evaluadorPremio);
        }

        /// <summary>
        /// Accepts an applicant for an award. It inserts a new active evaluator-award row or
        /// reactivates the existing one for the same user and award. It then clears the user's
        /// applicant flag, ensures the EVALUADOR-EXTERNO role and emails the user.
        /// </summary>
        public ActionResult AceptarEvaluador(string UsuarioID, string RolSeleccionado, int PremioID)
        {
            var evaluadorPremio = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == UsuarioID && x.PremioID == PremioID);

            var model = new EvaluadorPremio();
          
               if (evaluadorPremio==null)
                {
                    model.UsuarioID = UsuarioID;
                    model.PremioID = PremioID;
                    model.IsActive = true;
                    // Only the coordinator choice sets IsManager; any other choice leaves an
                    // existing row's IsManager as it was, so a former manager stays one.
                    if (RolSeleccionado == "COORDINADOR-EVALUADOR-EXTERNO")
                    {
                    model.IsManager = true;
                    }

                }
                else
                {
                    evaluadorPremio.IsActive = true;
                  if (RolSeleccionado == "COORDINADOR-EVALUADOR-EXTERNO")
                    {
                    evaluadorPremio.IsManager = true;
                    }
                }
                
           
            // The role check goes through ASP.NET Identity over a separate EFDbContext, so the
            // role change is saved independently of the repository saves below.
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new EFDbContext()));
            try
            {
                if (evaluadorPremio == null) // sino existe inserta si existe actualiza
                {
                    EvaluadorPremioRepository.GuardarEvaluadorPremio(model, User.Identity.GetUserId());

                }
                else
                {
                    EvaluadorPremioRepository.GuardarEvaluadorPremio(evaluadorPremio, User.Identity.GetUserId());
                }
                
                        var usuario = UsuarioRepository.GetUsuariosById(UsuarioID);
                        usuario.Aspirante = false;
                        usuario.IsActive = true;

                        // Both accepted roles end up with EVALUADOR-EXTERNO; a coordinator is
                        // distinguished only by IsManager on the award row.
                        if (!userManager.IsInRole(UsuarioID, "EVALUADOR-EXTERNO" ))
                {
                    userManager.AddToRole(UsuarioID, "EVALUADOR-EXTERNO");

                }
                        UsuarioRepository.GuardarUsuarios(usuario);
                        // Mail failures are caught inside AceptarEvaluadorEmail, so the redirect
                        // below still reports success; the real send result is only in
                        // TempData["MensajeEmail"].
                        AceptarEvaluadorEmail(usuario);  
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Data errors are logged to the console and rethrown, so the success redirect is
                // never reached.
                throw;
            }

            var tipo = "success";
            var mensaje = "Correo Enviado";
            var texto = "El correo fue enviado correctamente";

            return RedirectToAction("Aspirantes", new { tipo = tipo, mensaje = mensaje, texto = texto, PremioID = PremioID }); ;

        }
        
        /// <summary>
        /// Rejects an applicant: it stores the reason on the user and emails it, and reports the
        /// outcome through the Aspirantes redirect. It does not change the Aspirante flag, so the
        /// user stays in the applicant list.
        /// </summary>
        public ActionResult RechazarAspirante(FormCollection form)
        {
            Mensajes data = new Mensajes();
            // Convert.ToInt32 turns a missing PremioID (null) into 0 rather than throwing.
            var premioID = Convert.ToInt32(form["PremioID"]);
            string tipo;
            string mensaje;
            string texto;
            // HasKeys is false only for an empty form; with any key present the rejection runs,
            // even if userId or motivo are missing.
            if (form.HasKeys()) { 
                string userId = form["userId"];
                string motivo = form["motivo"];
                try
                {
                    var usuario = UsuarioRepository.GetUsuariosById(userId);
                    usuario.Comentario = motivo;
                    UsuarioRepository.GuardarUsuarios(usuario);
                    RechazarEvaluadorEmail(usuario, motivo);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }

                tipo = "success";
                mensaje = "Correo Enviado";
                texto = "El correo fue enviado correctamente";
                return RedirectToAction("Aspirantes", new { PremioID = premioID, tipo = tipo, mensaje = mensaje, texto = texto }); ;
            }
            // Reached only when the form has no keys at all.
            tipo = "error";
            mensaje = "Hubo un error";
            texto = "el correo no se pudo enviar";
            return RedirectToAction("Aspirantes", new { PremioID = premioID, tipo = tipo, mensaje = mensaje, texto = texto }); ;

        }

        private void RechazarEvaluadorEmail(ApplicationUser usuario, string motivo)
        {
            // The template sits under the application's physical root, so the path depends on the
            // site's deployment folder.
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + @"Content\EmailTemplates\PNC-no-cumple-evaluador.html");

            string ResultMessage;
            string readFile = reader.ReadToEnd();
            // Only the [motivos] placeholder is filled here; the two-argument overload ignores any
            // other bracketed tokens.
            readFile = replaceTextInEmailTemplate(readFile,motivo);
            reader.Close();
            GMailer mailer = new GMailer
            {
                ToEmail = usuario.Email,
                Subject = "Solicitud Rechazada",
                Body = readFile,
                IsHtml = true
            };
            // A send failure does not propagate; its message is stored for the next request
            // through TempData.
            try
            {
                mailer.Send();
                ResultMessage = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                ResultMessage = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = ResultMessage;
        }

        /// <summary>
        /// Sends the acceptance template unchanged; unlike the rejection mail, no placeholders are
        /// replaced.
        /// </summary>
        private void AceptarEvaluadorEmail(ApplicationUser usuario)
        {
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + @"Content\EmailTemplates\PNC-cumple-evaluador.html");

            string ResultMessage;
            string readFile = reader.ReadToEnd();
            reader.Close();
            GMailer mailer = new GMailer
            {
                ToEmail = usuario.Email,
                Subject = "Solicitud Aceptada",
                Body = readFile,
                IsHtml = true
            };
            try
            {
                mailer.Send();
                ResultMessage = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                ResultMessage = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = ResultMessage;
        }
        /// <summary>
        /// Shows the edit form for one evaluator-award row. The incoming mensaje/texto/tipo values
        /// are passed to the view unless the lookup fails.
        /// </summary>
        public ActionResult EditarEvaluador(int eID, string mensaje, string texto, string tipo)
        {
            var msg = mensaje;
            var msgtype = tipo;
            var msgtext = texto;

            var evaluadorPremio = EvaluadorPremioRepository.GetEvaluadorPremioById(eID);
            if (evaluadorPremio == null)
            {
                msgtype = "error";
                msg = "Proceso incompleto";
                msgtext = "No se pudo encontrar evaluador con el ID: " + eID;

                // This redirect carries no award ID, so EvaluadoresSinAginacion filters on a null
                // PremioID.
                return RedirectToAction("EvaluadoresSinAginacion", new { m = msg, t = msgtype, h = msgtext });
            }

            var premio = PremioRepository.GetPremioGetById(evaluadorPremio.PremioID);
            if (premio != null)
            {
               ViewBag.premio = premio;
            }

            var usuario = UsuarioRepository.GetUsuariosById(evaluadorPremio.UsuarioID);
            if (usuario == null)
            {
                msgtype = "error";
                msg = "Proceso incompleto";
                msgtext = "No se pudo encontrar un usuario con el ID: " + evaluadorPremio.UsuarioID;
                return RedirectToAction("EvaluadoresSinAginacion", new { ID = evaluadorPremio.PremioID, m = msg, t = msgtype, h = msgtext });
            }
            else
            {
                ViewBag.usuario = usuario;
            }
            var mensajes = new Mensajes() { mensaje = msg, tipo = msgtype, texto = msgtext };
            ViewBag.mensaje = mensajes;

            // Candidate teams are the active ones whose name contains the award type's Siglas. For
            // example, Siglas "PNC" matches a team named "PNC-Equipo 1". premio is read here even
            // though it was null-checked above.
            List<Equipos> equipos = _equipos.Equipos.Where(x => x.Nombre.Contains(premio.TipoPremio.Siglas) & x.Estado==true).ToList();

            EditarEvaluadorViewModel model = new EditarEvaluadorViewModel
            {
                Equipos = equipos,
                EvaluadorPremio= evaluadorPremio
            };  
            return View(model);
        }


        [Authorize]
        [HttpPost]
        public ActionResult EditarEvaluador(EditarEvaluadorViewModel model, int  premioID,bool IsManager = false,bool IsNew=false)
        {
            var EvaluadorPremio = model.EvaluadorPremio;
            EvaluadorPremio.PremioID = premioID;
            EvaluadorPremio.IsManager = IsManager;
            EvaluadorPremio.IsNew = IsNew;

            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new EFDbContext()));
            // Clearing ModelState drops binding errors from the posted view model, so the IsValid
            // check below starts from an empty state.
            ModelState.Clear();
            var equipo = EquipoRepository.Equipos.FirstOrDefault(e => e.EquipoID == EvaluadorPremio.EquipoID);
            if (equipo == null) 
            {
                var msg = "No se pudo encontrar un Equipo con el ID: " + EvaluadorPremio.EquipoID;  
                return RedirectToAction("EditarEvaluador", "Evaluador", new { eID = EvaluadorPremio.EvaluadorPremioID, mensaje = "Proceso incompleto", tipo = "error", texto = msg });
            }
            List<EquipoEvaluador> equipoEvaluadors = EquipoEvaluadorRepository.EquipoEvaluador.Where(x => x.EquipoID == equipo.EquipoID).ToList();

           // Assignment rows with InstitucionPostulanteID 0 or less are not counted. A team with
           // only such rows is refused with a warning.
           if(equipoEvaluadors.Where(x => x.InstitucionPostulanteID >0).ToList().Count == 0)
            {
                PremiosActivosDropDownList(EvaluadorPremio.PremioID);
                return RedirectToAction("EditarEvaluador", new { eID = EvaluadorPremio.EvaluadorPremioID,mensaje="Equipo sin memoria",texto= "El equipo debe tener por lo menos 1 memoria asiganda para la asignación de evaluadores",tipo="warning" });
            } 
           // Collects the names of the institutions assigned to the team, one entry per assignment
           // row.
           List<string> ips = new List<string>();
            foreach (var equipoE in equipoEvaluadors.Where(x => x.InstitucionPostulanteID > 0))
            {
                var ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(equipoE.InstitucionPostulanteID);
                ips.Add(ip.InstitucionNombre);
            }

            if (ModelState.IsValid )
            {
                var usuario = UsuarioRepository.GetUsuariosById(EvaluadorPremio.UsuarioID);
                usuario.Aspirante = false;
                // The user is saved before the evaluator row. If the evaluator save throws, the
                // applicant flag has already been cleared.
                UsuarioRepository.GuardarUsuarios(usuario);
                try
                {
                    EvaluadorPremioRepository.GuardarEvaluadorPremio(EvaluadorPremio, User.Identity.GetUserId());

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
            else {
                PremiosActivosDropDownList(EvaluadorPremio.PremioID);
                return RedirectToAction("EditarEvaluador", new { eID = EvaluadorPremio.EvaluadorPremioID }); 
            }
            
            return RedirectToAction("Index", new { ID = premioID});

        }

        /// <summary>
        /// Picks the coordinator or evaluator team-inclusion template from IsManager and fills in
        /// the user's full name and the list of assigned institutions. Passing "" for the reason
        /// removes any [motivos] token.
        /// </summary>
        private void AsignacionEvaluadorEmail(ApplicationUser user, List<string> ipNombre,bool IsManager)
        {
            string fileName = Request.PhysicalApplicationPath;
            string pathFile = "";
            if (IsManager)
            {
                pathFile = @"Content\EmailTemplates\Inclusion-Equipo-Coordinador.html";
            }
            else {
                pathFile = @"Content\EmailTemplates\Inclusion-Equipo-Evaluador.html";
            }

            fileName += pathFile;

            StreamReader reader = new StreamReader(fileName);

            string ResultMessage;
            string readFile = reader.ReadToEnd();
            readFile = replaceTextInEmailTemplate(readFile, user.NombreCompleto(user.Nombre, user.Apellido), ipNombre,""); 
            GMailer mailer = new GMailer();
            mailer.ToEmail = user.Email;  
            mailer.Subject = "Equipo de Evaluadores";
            mailer.Body = readFile;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                ResultMessage = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                ResultMessage = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            // As with the other mail helpers, success or failure is reported only through
            // TempData.
            TempData["MensajeEmail"] = ResultMessage;
        }

        [HttpGet]
        public ActionResult CambiarEstado(int id)
        {
            // The repository does the deactivation; the row is read again afterwards only to know
            // which award's Index to return to.
            EvaluadorPremioRepository.InactivarEvaluadorPremio(id, User.Identity.GetUserId());

            return RedirectToAction("Index", new { ID = EvaluadorPremioRepository.GetEvaluadorPremioById(id).PremioID });
        }


        [HttpPost]
        public bool  InactivarEvaluador(int id)
        {
            EvaluadorPremioRepository.InactivarEvaluadorPremio(id, User.Identity.GetUserId());
            var evaluador = EvaluadorPremioRepository.GetEvaluadorPremioById(id);
            // Returns true only if the reloaded row shows IsActive false, so the caller learns
            // whether the deactivation actually took effect.
            if (!evaluador.IsActive)
            {
                return true;
            }
            return false;
          

        }
        /// <summary>
        /// Fills ViewBag.PremioID with the active awards sorted by description, with
        /// PremioSeleccionado preselected.
        /// </summary>
        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {
            var premioQuery = (from d in PremioRepository.Premio where d.Estado == true orderby d.Descripcion select d);

            ViewBag.PremioID = new SelectList(premioQuery, "PremioID", "Descripcion", PremioSeleccionado);
        }

        private void EquipoEvaluadorDropDownList(object EquipoSeleccionado = null)
        {
            var equipoQuery = (from d in EquipoEvaluadorRepository.EquipoEvaluador where d.Estado == true orderby d.Descripcion select d);

            ViewBag.EquipoEvaluadorID = new SelectList(equipoQuery, "EquipoEvaluadorID", "Descripcion", EquipoSeleccionado);
        }

        /// <summary>
        /// Teams are filtered by award in memory after the query. Each label is Nombre and
        /// Descripcion joined by "-"; for example, Nombre "EQ1" and Descripcion "Norte" give
        /// "EQ1-Norte".
        /// </summary>
        private void EquipoDropDownList(int? premioID, object EquipoSeleccionado = null)
        {
            var equipoQuery = (from d in EquipoRepository.Equipos where d.Estado == true orderby d.Nombre select d);
            List<EquipoViewModel> lst = new List<EquipoViewModel>();
            foreach (Equipos equipos in equipoQuery)
            {
                if (equipos.PremioID == premioID)
                {
                    var equipomodel = new EquipoViewModel();
                    equipomodel.Nombre = equipos.Nombre + "-" + equipos.Descripcion;
                    equipomodel.EquipoID = equipos.EquipoID;
                    lst.Add(equipomodel);
                }

            }
            ViewBag.EquipoID = new SelectList(lst, "EquipoID", "Nombre", EquipoSeleccionado);
        }

        /// <summary>
        /// Fills a template's bracketed placeholders. [nombre] becomes the name, [memorias] becomes
        /// one &lt;li&gt; per entry of org, and [motivos] becomes the reason. For example, org
        /// ["A","B"] turns [memorias] into "&lt;li&gt;A&lt;/li&gt;&lt;li&gt;B&lt;/li&gt;". Unknown
        /// tokens stay as they are.
        /// </summary>
        private string replaceTextInEmailTemplate(string emailBody, string eNombre, List<string> org,string motivo)
        {
            Regex r = new Regex(@"\[(.*?)\]");
            
            // The matches come from the original body string, so reassigning emailBody inside the
            // loop does not change what is iterated. A repeated token is replaced everywhere on
            // its first match, and later matches do nothing.
            foreach (Match match in r.Matches(emailBody))
            {
                switch (match.Value)
                {
                    case "[nombre]":
                        emailBody = emailBody.Replace(match.Value, eNombre);
                        break;
                    case "[memorias]":
                        string organization = "";
                        foreach (string s in org)
                        {
                            // Each institution name is inserted as raw HTML inside the list item.
                            organization += "<li>" + s + "</li>";
                        }
                        emailBody = emailBody.Replace(match.Value, organization);
                        break;
                    case "[motivos]":
                        emailBody = emailBody.Replace(match.Value, motivo);
                        break;
                }

            }
            return emailBody;
        }
        /// <summary>
        /// Replaces only [motivos]; any other bracketed token in the template is left as it is.
        /// </summary>
        private string replaceTextInEmailTemplate(string emailBody,  string motivo)
        {
            Regex r = new Regex(@"\[(.*?)\]");

            foreach (Match match in r.Matches(emailBody))
            {
                if (match.Value == "[motivos]")
                {
                    emailBody = emailBody.Replace(match.Value, motivo);
                }
            }
            return emailBody;
        }

    }
}
