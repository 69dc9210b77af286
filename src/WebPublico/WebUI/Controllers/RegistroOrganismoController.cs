/*
 * Runs the review of institution registrations: it lists pending or rejected registrations, lets
 * staff edit them, and accepts or rejects each one, emailing the institution and its users.
 * Accepting copies the registration into a public-institution record. The edit post checks RNC and
 * school-code uniqueness, links or creates the responsible official, and stamps the current user.
 * Private helpers fill the ViewBag select lists used by the edit view, and two anonymous actions
 * return partial views for cascading province→municipality and regional direction→district lists.
 * The field tipoPremioId is set by accept and reject before the email helpers read it to choose a
 * subject and body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using Microsoft.AspNet.Identity;

namespace WebPublico.WebUI.Controllers
{
    public class RegistroOrganismoController : Controller
    {
        /// <summary>
        /// Repositories come from the constructor and are shared by every action of one controller
        /// instance.
        /// </summary>
        private IInstitucionPublicaRepository InstitucionPublicaRepository;
        private readonly IRegistroOrganismoRepository RegistroOrganismoRepository;
        private IFuncionariosRepository FuncionarioRepository;

        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;


        //Ubicacion Geografica
        private readonly IProvinciaRepository ProvinciaRepository;
        private readonly IDireccionRegionalRepository DireccionRegionalRepository;
        private readonly IDistritoEducativoRepository DistritoEducativoRepository;
        private readonly IMunicipioRepository MunicipioRepository;

        private readonly ISRSRepository SRSRepository;
        private readonly IDPSRepository DPSRepository;
        private readonly IUsuariosRepository UsuarioRepository;


        private const string pais = "República Dominicana";
        /// <summary>
        /// Read only by the two email helpers to pick a template: 1 and 3 select special texts and
        /// any other value the generic one. Both actions that send mail set it to 0 first.
        /// </summary>
        private int? tipoPremioId;

        /// <summary>
        /// Two IProvinciaRepository parameters are accepted. The field keeps
        /// provinciaRepositoryrovin because its assignment runs later.
        /// </summary>
        public RegistroOrganismoController(IInstitucionPublicaRepository institucionPublicaRepository,
            IProvinciaRepository provinciaRepository,
            IMunicipioRepository municipioRepository,
            IFuncionariosRepository funcionarioRepository,
            IInstitucionPostulanteRepository institucionPostulanteRepository,
            IProvinciaRepository provinciaRepositoryrovin,
            IDireccionRegionalRepository direccionRegionalRepository,  
            IDistritoEducativoRepository distritoEducativoRepository,
            ISRSRepository srsRepository,
            IDPSRepository dpsRepository,
            IRegistroOrganismoRepository registroOrganismoRepository,
            IUsuariosRepository            usuarioRepository) 
        {
            InstitucionPublicaRepository = institucionPublicaRepository;
            ProvinciaRepository = provinciaRepository;
            MunicipioRepository = municipioRepository;
            FuncionarioRepository = funcionarioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            ProvinciaRepository = provinciaRepositoryrovin;
            DistritoEducativoRepository = distritoEducativoRepository;
            DireccionRegionalRepository = direccionRegionalRepository;
            MunicipioRepository = municipioRepository;
            SRSRepository = srsRepository;
            DPSRepository = dpsRepository;
            RegistroOrganismoRepository = registroOrganismoRepository;
            UsuarioRepository = usuarioRepository;
        }
        // GET: RegistroOrganismo
        public ActionResult Index(string mensaje, string texto)
        {

            // Only registrations still awaiting validation or already rejected are listed.
            // Accepted ones drop out of this view.
            var model = RegistroOrganismoRepository.RegistroOrganismoLista.Where(
                x => x.Estado == "PENDIENTE-VALIDACION" ||
                     x.Estado == "RECHAZADA").ToList();


            // With an empty list the message and text go to TempData even when null. With a
            // non-empty list they are stored only when mensaje has content, so earlier TempData
            // survives a plain reload.
            if (model.Count == 0)
            {
                TempData["mensaje"] = mensaje;
                TempData["texto"] = texto;

                return View(model);
            }
            if (!String.IsNullOrEmpty(mensaje))
            {
                TempData["mensaje"] = mensaje;
                TempData["texto"] = texto;

            }

            return View(model);
        }

        /// <summary>
        /// Prepares the edit form for a registration. An unknown ID sends the user back to Index
        /// with the institucionNoExiste code.
        /// </summary>
        public ActionResult EditarRegistroOrganismo(int registroOrganismoID)
        {
            RegistroOrganismo registroOrganismo = RegistroOrganismoRepository.GetRegistroOrganismoById(registroOrganismoID);

            if (registroOrganismo == null)
            {
                return RedirectToAction("Index", new { mensaje = "institucionNoExiste" });
            }

            // Each list is built with the registration's stored value preselected. SRS and DPS get
            // no selection.
            ProvinciaDropDownList(registroOrganismo.ProvinciaID);
            MunicipioDropDownList(registroOrganismo.MunicipioId);
            DireccionRegionalDropDownList(registroOrganismo.DireccionRegionalID);
            SRSDropDownList(null);
            DPSDropDownList(null);
            // The view also receives the public institution that has the registration's
            // OrganismoID, or whatever the repository returns when none exists.
            ViewBag.organismo = InstitucionPublicaRepository.GetInstitucionById(registroOrganismo.OrganismoID);
            ViewBag.editarTitle = "Formulario para editar la institución";
            return View("EditarRegistroOrganismo", registroOrganismo);

        }
        /// <summary>
        /// Bind whitelists the posted fields. Estado and UsuarioID are not in the list, so they
        /// must be restored from the stored record before saving an existing institution.
        /// </summary>
        [HttpPost]
        public ActionResult EditarRegistroOrganismo([Bind(Include = "Nombre, RNC, DireccionFisica, ClasificacionSectorEducativo, DireccionRegionalID, DistritoEducativoID, Sector,ClasificacionSecotrSaludID, SRSID, DPSID, TelefonoOrganismo1, TelefonoOrganismo2, Email, Web, FuncionarioNombre, FuncionarioApellido, FuncionarioCargo, ProvinciaID, MunicipioID, CodigoCentroEducativo, OrganismoID")] Organismo organismo)
        {

            ViewBag.editar = "Editar";

            // Uniqueness check: another institution, with a different OrganismoID, already holding
            // this RNC sends the user to Account/Register with the "existe" code. A null posted
            // RNC skips the check.
            Organismo organismoMismoRNC = InstitucionPublicaRepository.Instituciones.Where(x => x.RNC == organismo.RNC).FirstOrDefault();

            if (organismoMismoRNC != null && organismo.RNC != null && organismoMismoRNC.OrganismoID != organismo.OrganismoID)
            {
                TempData["mensaje"] = "existe";
                ViewBag.mensaje = "Una institucíon con este numero de RNC: " + organismo.RNC + " ya existe";
                return RedirectToAction("Register", "Account", new { identificador = "postulante" });
            }
            // Same rule for the school code. For example, an institution with ID 5 posting code X
            // is refused when the first institution found with code X has ID 7.
            Organismo organismoMismoCodigo = InstitucionPublicaRepository.Instituciones.Where(x => x.CodigoCentroEducativo == organismo.CodigoCentroEducativo).FirstOrDefault();

            if (organismoMismoCodigo != null && organismo.CodigoCentroEducativo != null && organismoMismoCodigo.OrganismoID != organismo.OrganismoID)
            {
                TempData["mensaje"] = "existe";
                ViewBag.mensaje = "Una institucíon con este código: " + organismo.CodigoCentroEducativo + " ya existe";
                return RedirectToAction("Register", "Account", new { identificador = "postulante" });
            }
            // When validation fails, neither the official nor the institution is saved, and the
            // form is shown again.
            if (ModelState.IsValid)
            {
                // Officials are matched by exact first name and surname. A match is reused.
                // Otherwise a new official is stored from the posted name, surname and position.
                Funcionario funcionarioExistente = FuncionarioRepository.Funcionarios.Where(x => x.Nombre == organismo.FuncionarioNombre && x.Apellidos == organismo.FuncionarioApellido).FirstOrDefault();
                Funcionario funcionarioNuevo = new Funcionario();
                if (funcionarioExistente == null)
                {
                    funcionarioNuevo.Apellidos = organismo.FuncionarioApellido;
                    funcionarioNuevo.Cargo = organismo.FuncionarioCargo;
                    funcionarioNuevo.FullName = organismo.FuncionarioNombre + " " + organismo.FuncionarioApellido;
                    funcionarioNuevo.Nombre = organismo.FuncionarioNombre;

                    FuncionarioRepository.GuardarFuncionario(funcionarioNuevo);
                    // The new official's ID is read back after GuardarFuncionario, so it relies on
                    // the repository filling FuncionarioID on save.
                    organismo.FuncionarioID = funcionarioNuevo.FuncionarioID;
                }
                else
                {
                    organismo.FuncionarioID = funcionarioExistente.FuncionarioID;
                }

                // An existing institution, with a non-zero ID, records the current user as last
                // modifier. A new one records that user as its registrant.
                if (organismo.OrganismoID != 0)
                {
                    organismo.UsuarioUltModificacion = User.Identity.GetUserId();
                }
                else
                {
                    organismo.UsuarioID = User.Identity.GetUserId();
                }

                // ID 0 means a new institution. It starts as PENDIENTE-VALIDACION, is saved, and
                // the user returns to the postulant registration page without reaching the
                // redirect logic below.
                if (organismo.OrganismoID == 0)
                {
                    organismo.Estado = "PENDIENTE-VALIDACION";
                    InstitucionPublicaRepository.GuardarInstitucionPublica(organismo);
                    TempData["mensaje"] = "guardado";
                    return RedirectToAction("Register", "Account", new { identificador = "postulante" });
                }

                // El formulario no trae el estado ni el usuario que registró la institución
                Organismo organismoGuardado = InstitucionPublicaRepository.GetInstitucionById(organismo.OrganismoID) ?? organismo;
                // If the stored record is missing, the ?? fallback copies the object onto itself,
                // so the posted and just-set values stand.
                organismo.Estado = organismoGuardado.Estado;
                organismo.UsuarioID = organismoGuardado.UsuarioID;
                InstitucionPublicaRepository.GuardarInstitucionPublica(organismo);
            }
            else
            {
                // Lists are rebuilt with the posted selections, but the view gets a fresh
                // RegistroOrganismo that carries only OrganismoID.
                ProvinciaDropDownList(organismo.ProvinciaID);
                MunicipioDropDownList(organismo.MunicipioId);
                DireccionRegionalDropDownList(organismo.DireccionRegionalID);
                SRSDropDownList(organismo.SRSID);
                DPSDropDownList(organismo.DPSID);
                return View(new RegistroOrganismo { OrganismoID = organismo.OrganismoID });
            }

            // After saving, an institution linked to a postulation goes to that postulation's
            // profile with edicionCompleta. Otherwise it goes back to Index with guardado.
            var Institucionpostulante = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.InstitucionID == organismo.OrganismoID).FirstOrDefault();
            TempData["mensaje"] = "guardado";
            if (Institucionpostulante == null)
            {
                return RedirectToAction("Index", new { mensaje = "guardado" });
            }
            return RedirectToAction("Perfil", "InstitucionPostulante", new { InstitucionPostulanteID = Institucionpostulante.InstitucionPostulanteID, premioID = Institucionpostulante.PremioID, mensaje = "edicionCompleta" });
        }


        /// <summary>
        /// Accepting is POST-only with an antiforgery token. Each outcome ends in a redirect to
        /// Index with a message code and a text for the user.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AceptarOrganismo(int organismoId)
        {

            // Zero makes organismoCumpleEmail use its generic "Postulación (aceptada)" template.
            tipoPremioId = 0;
            string mensaje;
            string texto = "";

            RegistroOrganismo registroOrganismo = RegistroOrganismoRepository.GetRegistroOrganismoById(organismoId);

            if (registroOrganismo == null)
            {
                mensaje = "institucionNoExiste";
                texto = String.Format("La Institución con el ID: " + organismoId + " no existe");
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
            }


            // The registration is marked ACEPTADA and saved before the institution copy is stored.
            // If the later save or mail fails, the registration stays ACEPTADA and so no longer
            // appears in Index.
            registroOrganismo.Estado = "ACEPTADA";
            RegistroOrganismoRepository.GuardarRegistroOrganismo(registroOrganismo);
                
            // Copy turns the registration into the Organismo that gets saved as the public
            // institution.
            Organismo organismo = registroOrganismo.Copy(registroOrganismo);
            // The registration repository is disposed here and is not used again for the rest of
            // this request.
            RegistroOrganismoRepository.Dispose();

            try
            {
                InstitucionPublicaRepository.GuardarInstitucionPublica(organismo);
            }
            catch (Exception ex)
            {
                mensaje = "Error";
                texto = "Hubo un error: " + ex.Message;
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
            }
            // organismoCumpleEmail catches failures of each send itself. This catch only sees
            // exceptions raised outside those sends, such as while reading users.
            try
            {
                organismoCumpleEmail(registroOrganismo);
            }
            catch (Exception ex)
            {
                mensaje = "Error";
                texto = "Hubo un error: " + ex.Message;
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
            }

            mensaje = "emailEnviado";
            texto = String.Format("Se ha enviado a la institución {0} un correo con la notificación", registroOrganismo.Nombre);


            return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
        }



        /// <summary>
        /// Reads the registration ID and reason from the raw form. An empty form redirects to Home.
        /// A missing or non-numeric RegistroOrganismoID makes int.Parse throw outside any try
        /// block.
        /// </summary>
        public ActionResult RechazarOrganismo(FormCollection form)
        {

            if (form.HasKeys())
            {

                string UsuarioID = User.Identity.GetUserId();

                string comentario = form["motivo"];
                int registroOrganismoID = int.Parse(form["RegistroOrganismoID"]);

                string mensaje;
                string texto = "";

                RegistroOrganismo organismo = RegistroOrganismoRepository.GetRegistroOrganismoById(registroOrganismoID);

                if (organismo == null)
                {
                    mensaje = "institucionNoExiste";
                    texto = String.Format("La Institución con el ID: " + registroOrganismoID + " no existe");
                    return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
                }

                var institucionpostulante = InstitucionPostulanteRepository.InstitucionPostulantes.Where(x => x.InstitucionID == organismo.OrganismoID).FirstOrDefault(); 
                tipoPremioId = 0;
                
                try
                {
                    // The reason is saved on the registration with Estado RECHAZADA, and
                    // CambiarEstadoOrganismo then records the state change with the acting user's
                    // ID. An exception in either step stops the request before any mail is sent.
                    organismo.Comentarios = comentario;
                    organismo.Estado = "RECHAZADA";
                    RegistroOrganismoRepository.GuardarRegistroOrganismo(organismo);

                    RegistroOrganismoRepository.CambiarEstadoOrganismo(registroOrganismoID, "RECHAZADA", UsuarioID);
                }
                catch (Exception ex)
                {

                    mensaje = "error";
                    texto = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
                }

                try
                {
                    // A failure here is reported as emailNoEnviado, while the rejection itself
                    // stays saved.
                    organismoNoCumpleEmail(organismo);
                }
                catch (Exception ex)
                {

                    mensaje = "emailNoEnviado";
                    texto = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
                }

                mensaje = "emailEnviado";
                texto = String.Format("Se ha enviado a la institución {0} un correo con la notificación", organismo.Nombre);
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto });
            }

            return RedirectToAction("Index", "Home");


        }



        /// <summary>
        /// Sends the rejection notice to every user linked to the institution and then to the
        /// registration's own Email. Each send's result overwrites TempData["MensajeEmail"], so
        /// only the last one, the send to the registration address, remains.
        /// </summary>
        private void organismoNoCumpleEmail(RegistroOrganismo RegistroOrganismo)
        {

            string mensaje = "";
            // Deferred query of the emails of users whose InstitucionPublicaID equals the
            // registration's OrganismoID. Any() and the foreach each run it.
            var Usuarios = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == RegistroOrganismo.OrganismoID).Select(x => x.Email);

            // Having no users only sets a TempData note. The registration's own address is still
            // mailed afterwards.
            if (!Usuarios.Any())
            {
                TempData["MensajeEmail"] = "Hubo un error cargando los usuarios de esta institución";

            }

            string body = "";
            string subject = "";

            if (tipoPremioId == 1)
            {
                subject = "Postulación al PNC(rechazada)";
                body = string.Format("<p>Señores: <strong>{0}</strong>,<br/>esta institución ha sido rechazada por: {1}, favor hacer las correcciones sugeridas",
                                        RegistroOrganismo.Nombre, RegistroOrganismo.Comentarios);
            }
            else if (tipoPremioId == 3)
            {
                subject = "Postulación al PIMP (rechazada)";
                // The PIMP text does not include Comentarios, unlike the other two templates.
                body = string.Format("<p>Señores del(a) <strong>{0}</strong>, les informamos que su registro como postulantes al Premio Institucional a las Mejores Prácticas ha sido validado y considerado <strong>no conforme.</strong> Favor realizar las correcciones indicadas y realizar registro nuevamente.</br>Atentamente,</br><strong>Equipo de Coordinación del PIMP</strong>",
                                   RegistroOrganismo.Nombre);
            }
            else
            {
                subject = "Postulación (rechazada)";
                body = string.Format("<p>Señores: <strong>{0}</strong>,<br/>esta institución ha sido rechazada por: {1}, favor hacer las correcciones sugeridas",
                                        RegistroOrganismo.Nombre, RegistroOrganismo.Comentarios);
            }

            // One mailer instance is reused. Recipient, subject, body and HTML flag are set again
            // before every Send.
            var mailer = new ProyectoCalidad.Models.GMailer();

            foreach (var email in Usuarios)
            {
                mailer.ToEmail = email;
                mailer.Subject = subject;
                mailer.Body = body;
                mailer.IsHtml = true;
                // A failed send is turned into a message and does not stop the loop, so later
                // recipients are still tried.
                try
                {
                    mailer.Send();
                    mensaje = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = mensaje;
            }


            mailer.ToEmail = RegistroOrganismo.Email;
            mailer.Subject = subject;
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = mensaje;

        }
        /// <summary>
        /// Same flow as organismoNoCumpleEmail with acceptance texts: users linked to the
        /// institution first, then the registration's Email, with only the last result left in
        /// TempData.
        /// </summary>
        private void organismoCumpleEmail(RegistroOrganismo RegistroOrganismo)
        {

            string mensaje = "";
            var Usuarios = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == RegistroOrganismo.OrganismoID).Select(x => x.Email);
            if (!Usuarios.Any())
            {
                TempData["MensajeEmail"] = "Hubo un error cargando los usuarios de esta institución";

            }
            string body = "";
            string subject = "";

            // With tipoPremioId 0, as set by AceptarOrganismo, the else branch builds "Postulación
            // (aceptada)" with the institution name.
            if (tipoPremioId == 1)
            {
                subject = "Postulación al PNC(aceptada)";
                body = string.Format("<p>Señores: <strong>{0}</strong>,<br/>nos place informarle que su institución ha sido registrada correctamente, puede proceder a registrar los usuariois de la institucion",
                                        RegistroOrganismo.Nombre);
            }
            else if (tipoPremioId == 3)
            {
                subject = "Postulación al PIMP(aceptada)";
                body = string.Format("<p>Señores del(a) <strong>{0}</strong>, les informamos que su registro como postulantes al Premio Institucional a las Mejores Prácticas ha sido validado y considerado <strong>conforme. Pueden continuar con el llenado de la Guía CAF.</strong></br>Atentamente,</br><strong>Equipo de Coordinación del PIMP</strong>",
                                   RegistroOrganismo.Nombre);
            }
            else
            {
                subject = "Postulación (aceptada)";
                body = string.Format("<p>Señores: <strong>{0}</strong>,<br/>nos place informarle que su institución ha sido registrada correctamente, puede proceder a registrar los usuariois de la institucion",
                                        RegistroOrganismo.Nombre);
            }

            var mailer = new ProyectoCalidad.Models.GMailer();

            foreach (var email in Usuarios)
            {
                mailer.ToEmail = email;
                mailer.Subject = subject;
                mailer.Body = body;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send();
                    mensaje = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }
                TempData["MensajeEmail"] = mensaje;
            }


            mailer.ToEmail = RegistroOrganismo.Email;
            mailer.Subject = subject;
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = mensaje;

        }







        /// <summary>
        /// Anonymous endpoint for a cascading list: it returns the municipalities of one province
        /// as a partial view, with the given municipality preselected.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GetMunicipioList(int? provinciaId, object MunicipioSeleccionado = null)
        {
            List<Municipios> municipios = MunicipioRepository.Municipios.Where(x => x.ProvinciaID == provinciaId).ToList();
            ViewBag.MunicipiosList = new SelectList(municipios, "MunicipioId", "MunicipioNombre", MunicipioSeleccionado);
            return PartialView("_MostrarMunicipios");
        }
        /// <summary>
        /// Lists all municipalities sorted by name, not only those of the selected province. The
        /// ViewBag key equals the bound property name MunicipioID.
        /// </summary>
        private void MunicipioDropDownList(object municipioSeleccionado = null)
        {
            var MunicipiosQuery = from d in MunicipioRepository.Municipios
                                  orderby d.MunicipioNombre
                                  select d;
            ViewBag.MunicipioID = new SelectList(MunicipiosQuery, "MunicipioID", "MunicipioNombre", municipioSeleccionado);
        }
        /// <summary>
        /// Regional directions are ordered by Codigo, not by the displayed Nombre.
        /// </summary>
        private void DireccionRegionalDropDownList(object DireccionRegionalSeleccionada = null)
        {
            var DireccionesRegionalesQuery = from d in DireccionRegionalRepository.DireccionesRegionales
                                             orderby d.Codigo
                                             select d;
            ViewBag.DireccionRegionalID = new SelectList(DireccionesRegionalesQuery, "DireccionRegionalID", "Nombre", DireccionRegionalSeleccionada);
        }

        /// <summary>
        /// Districts are tied to their regional direction by code: those whose CodigoPadre equals
        /// the direction's Codigo, sorted by name. The lookup relies on the given
        /// DireccionRegionalID existing.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GetDistritosEducativosList(int DireccionRegionalID, object DistritoEducativoSeleccionado = null)
        {
            DireccionRegional direccion = DireccionRegionalRepository.GetDireccionRegionalByID(DireccionRegionalID);


            List<DistritoEducativo> DistritosEducativosQuery = DistritoEducativoRepository.DistritosEducativos
                                                                    .Where(x => x.CodigoPadre == direccion.Codigo)
                                                                    .OrderBy(x => x.Nombre)
                                                                    .ToList();
            ViewBag.DistritosList = new SelectList(DistritosEducativosQuery, "DistritoEducativoID", "Nombre", DistritoEducativoSeleccionado);
            return PartialView("_MostrarDistritosEducativos");
        }
        /// <summary>
        /// Builds the SRS list sorted by establishment name, with the given selection.
        /// </summary>
        private void SRSDropDownList(object SRSSeleccionada = null)
        {
            var SRSQuery = from s in SRSRepository.SRS
                           orderby s.NombreEstablecimiento
                           select s;
            ViewBag.SRSID = new SelectList(SRSQuery, "SRSID", "NombreEstablecimiento", SRSSeleccionada);
        }
        /// <summary>
        /// Builds the DPS list the same way as SRSDropDownList, from the DPS repository.
        /// </summary>
        private void DPSDropDownList(object DPSSeleccionada = null)
        {
            var DPSQuery = from s in DPSRepository.DPS
                           orderby s.NombreEstablecimiento
                           select s;
            ViewBag.DPSID = new SelectList(DPSQuery, "DPSID", "NombreEstablecimiento", DPSSeleccionada);
        }
        /// <summary>
        /// Provinces are sorted by the Provincia property while Nombre is the text shown. The
        /// selection is matched against ProvinciaID.
        /// </summary>
        private void ProvinciaDropDownList(object ProvinciaSeleccionada = null)
        {
            var ProvinciasQuery = from c in ProvinciaRepository.Provincias
                                  orderby c.Provincia
                                  select c;
            ViewBag.ProvinciaID = new SelectList(ProvinciasQuery, "ProvinciaID", "Nombre", ProvinciaSeleccionada);
        }
    }
}
