/*
 * Lets a logged-in jury member view and update the eight criterion scores and the jury comments
 * stored for one PIMP applicant institution. CalificarCriterioPIMP finds the institution's active
 * score row, unpacks its JSON comment list into a view model and renders it, or redirects away
 * when no active row exists. The form posts to GuardarPuntuacion, which finds the same row by its
 * own ID, copies the posted scores and comments onto it, saves it under the user's identity ID and
 * redirects back to CalificarCriterioPIMP with a success message. ListaPuntosDropDown puts a 0 to
 * 10 score list into ViewBag.puntos.
 */
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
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
    /// <summary>
    /// The actions shown read four of the injected repositories: jury, PIMP score, criteria and
    /// applicant institution.
    /// </summary>
    public class GuiaPostulantePuntuacionPimpController : Controller
    {
        public List<sp_CalcularPuntuacionSubCriterios> result;
        public List<sp_CalcularPuntuacionSubCriteriosPostVisita> resultPostVisita;
        public List<sp_CalculoPuntuacion> resultCriterio;
        IGuiaPostulantesRepository guiapostulantesRepository;
        IPremioRepository PremioRepository;
        IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        IGuiaRepository GuiaRepository;
        IUsuariosRepository UsuarioRepository;
        IEvaluadorPremioRepository EvaluadorPremioRepository;
        IEquiposRepository EquipoRepository;
        IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        IMemoriaGuiaPostulanteRepository MemoriaGuiaPostulanteRepository;
        IGuiaPostulantePuntuacionRepository GuiaPostulantePuntuacionRepository;
        IGuiaPostulantePuntuacionPimpRepository GuiaPostulantePuntuacionPimpRepository;
        IEvidenciasRepository EvidenciaRepository;
        IEjemplosRepository EjemploRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        private readonly IMemoriaGuiaPostulanteRepository MemoriaRepository;
        private readonly ICriteriosRepository CriterioRepository;
        const int defaultPageSize = 10;
        public int PageSize = 4;


        /// <summary>
        /// The constructor only stores the repositories. It takes two
        /// IMemoriaGuiaPostulanteRepository parameters and keeps each in its own field.
        /// </summary>
        public GuiaPostulantePuntuacionPimpController(IGuiaRepository GuiaRepo, IGuiaPostulantesRepository guiapostulantesRepo, IPremioRepository PremioRepo, IEjemplosRepository ejemploRepository, IInstitucionPostulanteRepository InstitucionPostulanteRepo, IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IEquiposRepository equipoRepository, IEquipoEvaluadorRepository equipoEvaluadorRepository, IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository, IGuiaPostulantePuntuacionRepository guiaPostulantePuntuacionRepository, IGuiaPostulantePuntuacionPimpRepository guiaPostulantePuntuacionPimpRepository, IJuradoRepository juradoRepository, IJuradoInstitucionRepository juradoInstitucionRepository, IMemoriaGuiaPostulanteRepository memoriaRepository, ICriteriosRepository criterioRepository, IEvidenciasRepository evidenciaRepository)
        {
            guiapostulantesRepository = guiapostulantesRepo;
            PremioRepository = PremioRepo;
            InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            EjemploRepository = ejemploRepository;
            GuiaRepository = GuiaRepo;
            UsuarioRepository = usuarioRepository;
            EvaluadorPremioRepository = evaluadorPremioRepository;
            EquipoRepository = equipoRepository;
            MemoriaGuiaPostulanteRepository = memoriaGuiaPostulanteRepository;
            GuiaPostulantePuntuacionRepository = guiaPostulantePuntuacionRepository;
            EvidenciaRepository = evidenciaRepository;
            EquipoEvaluadorRepository = equipoEvaluadorRepository;
            JuradoRepository = juradoRepository;
            JuradoInstitucionRepository = juradoInstitucionRepository;
            MemoriaRepository = memoriaRepository;
            GuiaPostulantePuntuacionPimpRepository = guiaPostulantePuntuacionPimpRepository;
            CriterioRepository = criterioRepository;
        }

        public ActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// The mensaje, texto and tipo arguments carry the alert that GuardarPuntuacion puts in its
        /// redirect. On a first visit they are empty strings, so the view gets a Mensajes object
        /// with no text.
        /// </summary>
        public ActionResult CalificarCriterioPIMP(int institucionPostulanteID, Boolean isReporte = false, string mensaje = "", string texto = "", string tipo = "")
        {
            var jurado = JuradoRepository.GetJuradoByUsuarioId(User.Identity.GetUserId());
            GuiaPostulantePuntuacionPimpModel model = new GuiaPostulantePuntuacionPimpModel();
            Mensajes mensajes = new Mensajes
            {
                mensaje = mensaje,
                texto = texto,
                tipo = tipo
            };
            // The view keeps the institution ID, the alert and the report flag in ViewBag, apart
            // from the model, so they are there on every render.
            ViewBag.ip = institucionPostulanteID;
            ViewBag.mensaje = mensajes;
            ViewBag.isreporte = isReporte;

            // A score row must have Estado set to true to count. If one institution has more than
            // one active row, FirstOrDefault takes whichever the repository query yields first.
            var puntuacion = GuiaPostulantePuntuacionPimpRepository.JuradoPimpPuntuaciones.FirstOrDefault(x => x.InstitucionPostulanteID == institucionPostulanteID && x.Estado == true);


            List<ComentariosJuradoModel> comentarios = new List<ComentariosJuradoModel>();

            if (puntuacion != null)
            {
                // A null or empty ComentarioJurado keeps the empty list, so the view never gets a
                // null collection. A stored value such as "[]" deserializes to an empty list as
                // well.
                comentarios = String.IsNullOrEmpty(puntuacion.ComentarioJurado) ? comentarios : JsonConvert.DeserializeObject<List<ComentariosJuradoModel>>(puntuacion.ComentarioJurado);
            }
            else
            {
                // With no active row there is nothing to edit. The method leaves early, and the
                // code below relies on puntuacion not being null.
                return RedirectToAction("Index", "InstitucionPostulantePimp", new { siglas = "PIMP", mensaje = "Tabla de puntuación no generada", texto = "Sin Tabla de Puntuación", tipo = "warning" });
            }

            model.ComentarioJurado = comentarios;
            model.PuntuacionCriterioCinco = puntuacion.PuntuacionCriterioCinco;
            model.PuntuacionCriterioUno = puntuacion.PuntuacionCriterioUno;
            model.PuntuacionCriterioDos = puntuacion.PuntuacionCriterioDos;
            model.PuntuacionCriterioTres = puntuacion.PuntuacionCriterioTres;
            model.PuntuacionCriterioCuatro = puntuacion.PuntuacionCriterioCuatro;
            model.PuntuacionCriterioSeis = puntuacion.PuntuacionCriterioSeis;
            model.PuntuacionCriterioSiete = puntuacion.PuntuacionCriterioSiete;
            model.PuntuacionCriterioOcho = puntuacion.PuntuacionCriterioOcho;
            // This ID is the only key GuardarPuntuacion uses to find the row again, so the view
            // must post it back.
            model.GuiaPostulantePuntuacionPimpID = puntuacion.GuiaPostulantePuntuacionPimpID;
            // All criteria are loaded without a filter so the view can show the name of each
            // scored criterion.
            model.Criterios = CriterioRepository.Criterios.ToList();
            model.InstitucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(institucionPostulanteID);

            return View(model);
        }

        /// <summary>
        /// The row is found by model.GuiaPostulantePuntuacionPimpID, not by
        /// institucionPostulanteID. The nullable institution argument is only used to build the
        /// redirect when no row is found.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarPuntuacion(GuiaPostulantePuntuacionPimpModel model, int? institucionPostulanteID, string criterioSeleccionado)
        {
            var puntuacion = GuiaPostulantePuntuacionPimpRepository.GetJuradoPimpPuntuacionById(model.GuiaPostulantePuntuacionPimpID);

            if (puntuacion != null)
            {
                // A null comment list from the form keeps the stored JSON. An empty list is not
                // null, so it serializes to "[]" and replaces the stored comments.
                puntuacion.ComentarioJurado = model.ComentarioJurado != null ? JsonConvert.SerializeObject(model.ComentarioJurado) : puntuacion.ComentarioJurado;
                // The timestamp changes on every save, even when no score or comment differs.
                puntuacion.UltimaActualizacion = DateTime.Now;


                // Each criterion is compared and then copied. Writing an equal value would change
                // nothing, so the eight checks end the same as copying all eight scores. For
                // example, posting 7 over a stored 5 stores 7.
                if (model.PuntuacionCriterioUno != puntuacion.PuntuacionCriterioUno)
                {
                    puntuacion.PuntuacionCriterioUno = model.PuntuacionCriterioUno;
                }
                if (model.PuntuacionCriterioDos != puntuacion.PuntuacionCriterioDos)
                {
                    puntuacion.PuntuacionCriterioDos = model.PuntuacionCriterioDos;
                }
                if (model.PuntuacionCriterioTres != puntuacion.PuntuacionCriterioTres)
                {
                    puntuacion.PuntuacionCriterioTres = model.PuntuacionCriterioTres;
                }
                if (model.PuntuacionCriterioCuatro != puntuacion.PuntuacionCriterioCuatro)
                {
                    puntuacion.PuntuacionCriterioCuatro = model.PuntuacionCriterioCuatro;
                }
                if (model.PuntuacionCriterioCinco != puntuacion.PuntuacionCriterioCinco)
                {
                    puntuacion.PuntuacionCriterioCinco = model.PuntuacionCriterioCinco;
                }
                if (model.PuntuacionCriterioSeis != puntuacion.PuntuacionCriterioSeis)
                {
                    puntuacion.PuntuacionCriterioSeis = model.PuntuacionCriterioSeis;
                }
                if (model.PuntuacionCriterioSiete != puntuacion.PuntuacionCriterioSiete)
                {
                    puntuacion.PuntuacionCriterioSiete = model.PuntuacionCriterioSiete;
                }
                if (model.PuntuacionCriterioOcho != puntuacion.PuntuacionCriterioOcho)
                {
                    puntuacion.PuntuacionCriterioOcho = model.PuntuacionCriterioOcho;
                }

                // The repository receives the current user's identity ID along with the changed
                // entity and does the save.
                GuiaPostulantePuntuacionPimpRepository.GuardarJuradoPimpPuntuacion(puntuacion, User.Identity.GetUserId());
            }
            // Redirecting after the POST means a browser refresh reloads the page instead of
            // posting again. The row's own institution ID wins over the posted one. When no row
            // was found, the posted ID is used, which may be null, and the same success alert is
            // passed.
            return RedirectToAction("CalificarCriterioPIMP", new { institucionPostulanteID = puntuacion != null ? puntuacion.InstitucionPostulanteID : institucionPostulanteID, mensaje = "Évaluación registrada", texto = "Los datos de la evaluación fueron registrados correctamente", tipo = "success" });
        }

        /// <summary>
        /// Builds the score choices 0 to 10. Each item has an integer Value and the same number as
        /// display text in Indice.
        /// </summary>
        private void ListaPuntosDropDown(object puntoSeleccionado = null)
        {
            var listaPuntos = new List<PuntosModel> {
                    new PuntosModel {
                          Value = 0,
                          Indice = "0"
                     },
                     new PuntosModel {
                          Value = 1,
                          Indice = "1"
                     },
                     new PuntosModel {
                          Value = 2,
                          Indice = "2"
                     },
                     new PuntosModel {
                          Value = 3,
                          Indice = "3"
                     },
                     new PuntosModel {
                          Value = 4,
                          Indice = "4"
                     },
                    new PuntosModel {
                          Value = 5,
                          Indice = "5"
                     },
                      new PuntosModel {
                          Value = 6,
                          Indice = "6"
                     },
                      new PuntosModel {
                          Value = 7,
                          Indice = "7"
                     },
                      new PuntosModel {
                          Value = 8,
                          Indice = "8"
                     },
                      new PuntosModel {
                          Value = 9,
                          Indice = "9"
                     },
                      new PuntosModel {
                          Value = 10,
                          Indice = "10"
                     }
                 };
            // SelectList uses Value as the option value and Indice as the label, and marks the
            // item whose Value equals puntoSeleccionado. For example, passing 7 preselects "7",
            // and the default null selects nothing.
            ViewBag.puntos = new SelectList(listaPuntos, "Value", "Indice", puntoSeleccionado);
        }

    }
}
