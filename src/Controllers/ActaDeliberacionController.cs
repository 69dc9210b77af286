/*
 * Handles deliberation minutes (actas) for the active award whose type matches the given siglas.
 * It lists them, prepares a new or existing record for the shared CrearActaDeliberacion form,
 * accepts a PDF upload, and serves the stored PDF or a Word template. Award lookups take the first
 * active Premio whose TipoPremio.Siglas matches, and siglas is carried through the redirects so
 * the user returns to the same award's list. Uploads are written under ~/Reporte/Actas/{PremioID}
 * with a generated name, and the record's DocumentoReferencia is what later lets the download
 * action rebuild that path. Failures that re-render the form put a Mensajes object in
 * ViewBag.mensaje, while the download failure uses TempData because it redirects.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class ActaDeliberacionController : Controller
    {
        private readonly IReporteActaDeliberacionRepository ReporteActaDeliberacionRepository;
        private IUsuariosRepository UsuarioRepository;
        private IPremioRepository premioRepository;
        private IJuradoRepository JuradoRepository;

        /// <summary>
        /// All four repositories arrive through the constructor and are stored as given, with no
        /// null checks.
        /// </summary>
        public ActaDeliberacionController(IPremioRepository premioRepo, IReporteActaDeliberacionRepository reporteActaDeliberacionRepository, IJuradoRepository juradoRepository, IUsuariosRepository usuarioRepository)
        {
            ReporteActaDeliberacionRepository = reporteActaDeliberacionRepository;
            premioRepository = premioRepo;
            UsuarioRepository = usuarioRepository;
            JuradoRepository = juradoRepository;
        }
        // GET: ActaDeliberacion
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult ActaDeliberacion(string siglas)
        {
            // Picks the first active award with these siglas; when none is active, the list view
            // gets an empty array instead of null.
            var premio = premioRepository.Premio.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado);
            var usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            var jurado = JuradoRepository.GetJuradoByUsuarioId(usuario.Id);
            var model = premio == null ? new ReporteActaDeliberacion[0] : ReporteActaDeliberacionRepository.GetReporteActaDeliberacionByPremioId(premio.PremioID);
            //crear varibala de la vista
            ViewBag.siglas = siglas;
            // The list is rendered by the ReporteActasDeliberacion view rather than one named
            // after this action, with siglas placed in ViewBag for its links.
            return View("ReporteActasDeliberacion", model);
        }

        public ActionResult CrearActaDeliberacion(string siglas)
        {
            var premio = premioRepository.Premio.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado);
            // Without an active award there is no PremioID to attach, so the user is sent back to
            // the list.
            if (premio == null)
            {
                return RedirectToAction("ActaDeliberacion", new { siglas = siglas });
            }
            // Both timestamps start as the current server time; nothing is persisted here, and the
            // record is only saved when the form is posted.
            ReporteActaDeliberacion model = new ReporteActaDeliberacion()
            {
                PremioID = premio.PremioID,
                Premio = premio,
                Creacion = DateTime.Now,
                Modificaicon = DateTime.Now,
            };
            return View(model);
        }

        public ActionResult DescargarPlantilla(string siglas)
        {
            // The template is a fixed file under ~/Referencias; if it is missing, the user is sent
            // back to the list instead of getting an error, and otherwise it is downloaded as
            // PlantillaActa.docx.
            string path = Server.MapPath("~/Referencias/") + "MODELO_ACTA_DELIBERACION.docx";
            if (!System.IO.File.Exists(path))
            {
                return RedirectToAction("ActaDeliberacion", new { siglas = siglas });
            }
            return File(path, "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "PlantillaActa.docx");
        }

        public ActionResult EditarActaDeliberaion(int? id, string siglas)
        {

            // A missing id and an id with no matching record both fall back to a blank creation
            // form for the same award.
            if (!id.HasValue)
            {
                return RedirectToAction("CrearActaDeliberacion", new { siglas = siglas });
            }
            var model = ReporteActaDeliberacionRepository.GetReporteActaDeliberacionById(id);
            if (model == null)
            {
                return RedirectToAction("CrearActaDeliberacion", new { siglas = siglas });
            }
            // Editing reuses the creation view, filled with the stored record.
            return View("CrearActaDeliberacion", model);
        }

        [HttpPost, Authorize(Roles = "SECRETARIA-JURADO,ADMIN,JURADO"), ValidateAntiForgeryToken]
        public ActionResult EditarActaDeliberaion(ReporteActaDeliberacion model, HttpPostedFileBase acta)
        {
            if (ModelState.IsValid)
            {

                string path = string.Empty;

                //siglas prara redireccionar
                string siglas = premioRepository.GetPremioGetById(model.PremioID).TipoPremio.Siglas;

                //obtenemos usario quien guardara el informeActa
                var usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());


                // Only a user whose Role is exactly JURADO gets the president check; other roles,
                // and a JURADO with no Jurado record, go straight to the file checks.
                if (usuario.Role == "JURADO")
                {
                    var jurado = JuradoRepository.GetJuradoByUsuarioId(usuario.Id);

                    // Anything other than Presidente equal to true is refused.
                    if (jurado != null && jurado.Presidente != true)
                    {

                        //Mensaje al usuario de que no puede cargar el informe acta
                        Mensajes msg = new Mensajes()
                        {
                            mensaje = "Acceso Denegado",
                            texto = "Solo el presidente del jurado, la secretaria o la coordinación del premio pueden cargara el acta",
                            tipo = "warning"
                        };
                        ViewBag.mensaje = msg;
                        return View("CrearActaDeliberacion", model);
                    }

                }


                //Confirmamos que el documento no sea nulo
                if (acta == null)
                {
                    // The upload checks run in order: missing file, then a size above 3183040
                    // bytes (a file of exactly that size passes), then an extension other than
                    // .pdf in any letter case. The first failure re-renders the form with its
                    // message.
                    Mensajes msg = new Mensajes()
                    {
                        mensaje = "Documento Requerido",
                        texto = "Es necesario cargar un documento, extension pdf",
                        tipo = "warning"
                    };
                    ViewBag.mensaje = msg;
                    return View("CrearActaDeliberacion", model);
                }
                //Si el archivo tiene mas de 3 MB le decimos que intente con uno mas pequeño
                else if (acta.ContentLength > 3183040)
                {
                    Mensajes msg = new Mensajes()
                    {
                        mensaje = "Documento muy grande",
                        texto = "Por favor suministre un documento que tenga 3 MB o menos",
                        tipo = "warning"
                    };
                    ViewBag.mensaje = msg;
                    return View("CrearActaDeliberacion", model);
                }else if( Path.GetExtension(acta.FileName).ToUpper() != ".PDF")
                {
                    Mensajes msg = new Mensajes()
                    {
                        mensaje = "Documento Iválido",
                        texto = "Es necesario que el documetno sea extension pdf",
                        tipo = "warning"
                    };
                    ViewBag.mensaje = msg;
                    return View("CrearActaDeliberacion", model);
                }
                else
                {
                    //path
                    var saveFilePath = Server.MapPath("~/Reporte/Actas/" + model.PremioID);
                    // CreateDirectory does nothing when the folder exists, so each award's folder
                    // is created on its first upload and reused after that.
                    Directory.CreateDirectory(saveFilePath);

                    // A fresh GUID name keeps uploads with the same original name from overwriting
                    // each other; the user's own file name is kept only in DocumentoNombre.
                    var docName = Guid.NewGuid().ToString();

                    //path completo del archivo
                    path = Path.Combine(saveFilePath +"/"+ docName + ".pdf");

                    // The file is written to disk before the repository call, so the record is
                    // saved only after its PDF has been stored.
                    acta.SaveAs(path);

                    model.DocumentoNombre = acta.FileName;
                    model.DocumentoReferencia = docName + ".pdf";


                    // The model is passed along with the saving user's id and the two literal
                    // strings shown; how they are used is up to the repository.
                    ReporteActaDeliberacionRepository.GuardarReporteActaDeliberacion(model,usuario.Id, "ReporteActaDeliberacion", "ReporteActaDeliberacionID");


                    return RedirectToAction("ActaDeliberacion", new { siglas = siglas});
                }
            }



            // Reached only when model validation failed.
            Mensajes ms = new Mensajes()
            {
                mensaje = "Validación incompleta",
                texto = "hubo un error validando los campos, revise los campos y comple los necesarios",
                tipo = "error"
            };
            ViewBag.mensaje = ms;
            return View("CrearActaDeliberacion", model);
        }


        public ActionResult DescargarActaDeliberacion(int id)
        {
            var model = ReporteActaDeliberacionRepository.GetReporteActaDeliberacionById(id);

            // Rebuilds the upload path from PremioID and DocumentoReferencia, matching how the
            // POST action stored the file.
            var path = Server.MapPath("~/Reporte/Actas/" + model.PremioID) + "/" + model.DocumentoReferencia;
            //confirmar si el archivo existe

            if (!System.IO.File.Exists(path))
            {
                Mensajes ms = new Mensajes()
                {
                    mensaje = "Archivo no existe",
                    texto = "El archivo que intenta ver ha sido eliminado o removido, confirme con el evaluador de la memoria, o la coordinación del premio.",
                    tipo = "error"
                };
                // TempData carries the message across the redirect, which ViewBag could not do.
                TempData["message"] = ms;
                return RedirectToAction("ActaDeliberacion", new { siglas = model.Premio.TipoPremio.Siglas });
            }

            // The inline disposition lets the browser display the PDF rather than save it, using
            // the fixed name ActaDeliberacion.
            Response.AddHeader("Content-Disposition", "inline; filename=ActaDeliberacion");

            return File(path, "application/pdf");

        }

    }
}
