/*
 * Serves the jury-member (Jurado) pages of an MVC site. Index lists active jurors that have
 * institution assignments, and SinAsignacion lists a prize's jurors that have no active
 * assignment. DelegarPresidencia makes one juror president and demotes the other presidents of the
 * same prize type, keeping each user's IsJurado flag in step with Presidente. All data comes from
 * repositories injected into the constructor, and the private helpers put SelectLists into ViewBag
 * for the views' dropdowns.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Utilities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;
using Microsoft.Ajax.Utilities;
using System.Data.Entity;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Applies to every action, so each one needs an authenticated user; the method-level
    /// [Authorize] attributes below repeat this.
    /// </summary>
    [Authorize]
    public class JuradoController : Controller
    {
        private readonly IJuradoRepository JuradoRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IUsuariosRepository UsuariosRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private readonly IGuiaPostulantePuntuacionPimpRepository GuiaPostulantePuntuacionPimpRepository;
        private readonly ICriteriosRepository CriterioRepository;

        /// <summary>
        /// Only stores the injected repositories; the actions read and save through them.
        /// </summary>
        public JuradoController(
            IJuradoRepository juradoRepository,
            IUsuariosRepository usuariosRepository,
            IPremioRepository premioRepository,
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
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            GuiaPostulantePuntuacionPimpRepository = guiaPostulantePuntuacionPimpRepository;
            CriterioRepository = criterioRepository;
        }

        public ActionResult Index(string userID)
        {
            var jurados = JuradoRepository.Jurado.Where(x => x.Estado == true).ToList();

            // DistinctBy runs in memory after AsEnumerable and keeps one link per juror whatever
            // its Estado, so a juror whose links are all inactive still passes the filter below,
            // but with an empty institution list.
            var listaJuradoInstitucion = JuradoInstitucionRepository.JuradoInstitucion.AsEnumerable().DistinctBy(x => x.JuradoID).ToList();
            var juradosFiltrados = jurados.Where(x => listaJuradoInstitucion.Any(a => a.JuradoID.Equals(x.JuradoID))).ToList();
            var jmodel = new List<JuradoViewModel>();

            foreach (Jurado juradosTemp in juradosFiltrados)
            {
                var juradoMostrar = new JuradoViewModel();

                juradoMostrar.Jurados = juradosTemp;
                // Runs one query per juror, keeping only that juror's active links. The projection
                // runs after ToList, so it builds detached InstitucionPostulante objects holding
                // just the ID, PremioID and name read from each link's InstitucionPostulante.
                juradoMostrar.InstitucionesPostulantes = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.JuradoID == juradosTemp.JuradoID && x.Estado == true).ToList()
                    .Select(x => new InstitucionPostulante()
                    {
                        InstitucionPostulanteID = x.InstitucionPostulanteID,
                        PremioID = x.PremioID,
                        InstitucionNombre = x.InstitucionPostulante.InstitucionNombre

                    }).ToList();

                jmodel.Add(juradoMostrar);
            }

            var listaJurados = JuradoInstitucionRepository.JuradoInstitucion.Where(x => x.Estado == true).ToList();

            // Fills ViewBag.InstitucionPostulanteID for the dropdown in the Index view.
            InstitucionesPostulantesActivasDropDownList();
            return View(jmodel);
        }

        /// <summary>
        /// The optional mensaje, texto and tipo values are packed into a Mensajes object in ViewBag
        /// for the view to show.
        /// </summary>
        public ActionResult SinAsignacion(int premioID, string mensaje = "", string texto = "", string tipo = "")
        {

            List<Jurado> jurado = JuradoRepository.Jurado.Where(x => x.PremioID == premioID).ToList();
            // Unlike Index, only active links count here, so a juror whose links are all inactive
            // shows as unassigned.
            var siAsignado = JuradoInstitucionRepository.JuradoInstitucion.AsEnumerable().Where(x => x.Estado == true).DistinctBy(x => x.JuradoID).Select(x => x.JuradoID).ToList();

            // Example: jurors 1, 2 and 3 belong to the prize and only juror 2 has an active link,
            // so the view receives jurors 1 and 3.
            jurado.RemoveAll(x => siAsignado.Contains(x.JuradoID));

            // The view gets premioID back to build its links for the same prize.
            ViewBag.premioID = premioID;

            var message = new Mensajes();
            message.mensaje = mensaje;
            message.texto = texto;
            message.tipo = tipo;
            ViewBag.mensaje = message;

            return View(jurado);
        }

        [HttpPost, AuthorizedJurado, ValidateAntiForgeryToken]
        public ActionResult DelegarPresidencia(int id, string siglas, string url)
        {
            Jurado jurado = JuradoRepository.GetJuradoById(id);

            // A juror who is already president stays so; a false or null flag becomes true.
            if (jurado.Presidente == false || jurado.Presidente == null)
            {
                jurado.Presidente = true;
            }

            // Demotes every other president whose prize has a type with the same Siglas, even on
            // another prize of that type. Each one is saved, and its user loses IsJurado.
            foreach (Jurado jurados in JuradoRepository.Jurado.Where(x => x.Premio.TipoPremio.Siglas == siglas && x.Presidente == true && x.JuradoID != id).ToList())
            {
                jurados.Presidente = false;
                JuradoRepository.GuardarJurado(jurados);
                ApplicationUser original = UsuariosRepository.GetUsuariosById(jurados.UsuarioId);
                original.IsJurado = false;
                UsuariosRepository.GuardarUsuarios(original);
            }

            // Runs before the redirect, so whatever it stores in TempData reaches the next
            // request.
            EnviarMensaje.Enviar(TempData, "green", 1);
            JuradoRepository.GuardarJurado(jurado);
            // Sets the new president's user to IsJurado = true, matching the demoted users set to
            // false above.
            ApplicationUser usuario = UsuariosRepository.GetUsuariosById(jurado.UsuarioId);
            usuario.IsJurado = true;
            UsuariosRepository.GuardarUsuarios(usuario);

            // Returns only to a same-site address; anything else falls back to Index.
            if (EsUrlDelSitio(url))
            {
                return Redirect(url);
            }

            return RedirectToAction("Index");
        }

        private bool EsUrlDelSitio(string url)
        {
            if (Url.IsLocalUrl(url))
            {
                return true;
            }

            Uri destino;
            return Request.Url != null
                && Uri.TryCreate(url, UriKind.Absolute, out destino)
                && Uri.Compare(destino, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        [Authorize]
        public ActionResult Perfil(string userID)
        {

            // The only input is a string, so ModelState is normally valid. If it is not, the view
            // gets no model.
            if (ModelState.IsValid)
            {
                if (userID == null)
                {
                    return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                }

                var user = UsuariosRepository.GetUsuariosById(userID);

                if (user == null)
                {
                    return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                }

                // The default image path is set only on the object passed to the view; it is not
                // saved here.
                if (user.Imagen == null)
                {
                    user.Imagen = "~/Imagenes/user-default.png";
                }

                ViewBag.user = user;
                return View(user);
            }
            return View();
        }


        [Authorize]
        public ActionResult CrearJurado()
        {
            // Uses the EditarJurado view with an empty Jurado, so the same POST action receives
            // new jurors and edited ones.
            Jurado jurado = new Jurado();

            return View("EditarJurado", jurado);
        }

        public ActionResult EditarJurado(int juradoID)
        {
            Jurado jurado = JuradoRepository.GetJuradoById(juradoID);

            return View("EditarJurado", jurado);
        }

        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryTokenAttribute]
        public ActionResult EditarJurado(Jurado jurado)
        {
            // When the model is invalid, the form is shown again with the submitted values and
            // their validation messages.
            if (ModelState.IsValid)
            {
                JuradoRepository.GuardarJurado(jurado);
                return RedirectToAction("Index");
            }

            return View("EditarJurado", jurado);
        }

        /// <summary>
        /// A GET request that creates and saves an active juror for the user. The juror takes the
        /// prize of the given institution, but the institution itself is not linked to it here.
        /// </summary>
        public ActionResult AsignarJurado(string userID, int InstitucionPostulanteID)
        {
            Jurado jur = new Jurado();
            jur.Estado = true;
            jur.UsuarioId = userID;
            jur.PremioID = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID).PremioID;

            JuradoRepository.GuardarJurado(jur);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Puts the active prizes, ordered by Descripcion, into ViewBag.PremioID, with an optional
        /// preselected value.
        /// </summary>
        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {
            var premiosQuery = from a in PremioRepository.Premio
                               where a.Estado == true
                               orderby a.Descripcion
                               select a;
            ViewBag.PremioID = new SelectList(premiosQuery, "PremioID", "Descripcion", PremioSeleccionado);
        }


        /// <summary>
        /// Lists active jurors ordered by user name. Each item is shown as Nombre-Apellido, for
        /// example Ana and Ruiz become "Ana-Ruiz", and carries its UsuarioId. Each juror needs a
        /// loaded Usuario.
        /// </summary>
        private void JuradoInstitucionDropDownList(object JuradoInstitucionSeleccionado = null)
        {
            var juradoQuery = from a in JuradoRepository.Jurado
                              where a.Estado == true
                              orderby a.Usuario.Nombre
                              select a;

            var listaJuradoConNombre = new List<UsuarioViewModel>();
            foreach (Jurado jur in juradoQuery)
            {
                var user = new UsuarioViewModel();
                user.Nombre = jur.Usuario.Nombre + "-" + jur.Usuario.Apellido;
                user.Id = jur.UsuarioId;
                listaJuradoConNombre.Add(user);
            }

            ViewBag.EquipoID = new SelectList(listaJuradoConNombre, "EquipoID", "Nombre", JuradoInstitucionSeleccionado);
        }

        private void InstitucionesPostulantesActivasDropDownList(object InstitucionPostulanteSeleccionada = null)
        {
            // Groups by name and keeps the first row of each group, so institutions that share a
            // name appear once, with that row's ID as the option value.
            var lista = InstitucionPostulanteRepository.InstitucionPostulantes.GroupBy(i => i.InstitucionNombre).Select(i => i.FirstOrDefault()).ToList();

            ViewBag.InstitucionPostulanteID = new SelectList(lista, "InstitucionPostulanteID", "InstitucionNombre", InstitucionPostulanteSeleccionada);
        }
    }
}
