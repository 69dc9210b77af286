/*
 * Serves the MVC pages that list, create, show and edit award institutions (InstitucionPremio),
 * with all reads and writes going through repositories passed to the constructor. The create
 * action, the edit GET action and an invalid edit POST fill ViewBag.PremioID with the award
 * dropdown before rendering the edit view. A valid edit POST checks that the current user owns the
 * stored record, saves uploaded images and documents under per-name folders in the site's Usuarios
 * area, makes the current user the owner, saves the entity and redirects to that user's profile.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace WebPublico.WebUI.Controllers
{
    public class InstitucionPremioController : Controller
    {
        // GET: InstitucionPremio
        public ActionResult Index()
        {
            // Lists every institution, with no filter by owner or state.
            List<InstitucionPremio> instituciones = InstitucionPremioRepository.Instituciones.ToList<InstitucionPremio>();
            return View(instituciones);
        }

        public ActionResult CrearNuevaInstituciónPremio()
        {
            // A blank entity has InstitucionPremioID 0, which the POST action treats as the create
            // case when it redirects back.
            InstitucionPremio institucionPremio = new InstitucionPremio();
            PremiosDropDownList();
            // Create and edit share one view, so saving a new record posts to the same action as
            // editing.
            return View("EditarInstitucionPremio", institucionPremio);
        }

        public ActionResult EditarInstitucionPremio(int InsticionID)
        {
            InstitucionPremio institucionPremio = InstitucionPremioRepository.GetInstitucionById(InsticionID);
            // The current award is passed as the selected value, so the dropdown opens on it.
            PremiosDropDownList(institucionPremio.PremioID);
            return View(institucionPremio);
        }

        public ActionResult Perfil(string id)
        {
            if (id != null)
            {
                // The id is a user id, not an institution id; the first institution owned by that
                // user is shown.
                var institucionPremio = InstitucionPremioRepository.Instituciones.FirstOrDefault(x => x.UserID == id);
                if (institucionPremio == null)
                {
                    // A user who owns no institution is sent to the create page.
                    return RedirectToAction("CrearNuevaInstituciónPremio");
                }
                ApplicationUser user = UsuarioRepository.GetUsuariosById(institucionPremio.UserID);
                ViewBag.users = user;
                return View(institucionPremio);
            }
            else
            {
                return RedirectToAction("Inactivo", "Account");
            }
        }

        [Authorize]
        [HttpPost]
        public ActionResult EditarInstitucionPremio(InstitucionPremio institucionPremio, List<HttpPostedFileBase> uploads)
        {
            if (ModelState.IsValid)
            {
                // Only the institution's own user may change it
                InstitucionPremio institucionGuardada = InstitucionPremioRepository.GetInstitucionById(institucionPremio.InstitucionPremioID);
                // A record with no stored match, such as a new one, passes this check; only a
                // stored record owned by someone else is refused.
                if (institucionGuardada != null && institucionGuardada.UserID != User.Identity.GetUserId())
                {
                    return RedirectToAction("Inactivo", "Account");
                }
                string filePath = string.Empty;
                try
                {
                    // A null upload list counts as no files, so the entity is still saved.
                    foreach (var file in uploads ?? new List<HttpPostedFileBase>())
                    {
                        if (file != null)
                        {

                            var fileSize = file.ContentLength;
                            // Accepts sizes from 1 to 3,999,999 bytes; an empty file or one of
                            // 4,000,000 bytes or more ends the request with a redirect back to the
                            // form, and nothing is saved.
                            if (file != null && fileSize < 4000000 && fileSize > 0)
                            {
                                var fil = new FilePath
                                {
                                    FileName = Path.GetFileName(file.FileName),
                                    Extension = Path.GetExtension(file.FileName)
                                };
                                // Each accepted file replaces the list with a one-item list, so
                                // after the loop Files holds only the last accepted file.
                                institucionPremio.Files = new List<FilePath>() { fil };
                                var extension = Path.GetExtension(file.FileName);
                                // A new GUID names each stored file, so two uploads with the same
                                // original name do not overwrite each other.
                                var guid = Guid.NewGuid().ToString();

                                // ToUpper makes the test case-insensitive, so ".Png" matches
                                // ".PNG"; a file matching neither list is not written to disk.
                                if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG")
                                {
                                    var imagenes = @"/Usuarios/Imagenes/" + institucionPremio.Nombre;
                                    // The folder name comes from the posted Nombre, so a name that
                                    // leaves the images folder, such as one with "..", is refused
                                    // and the user is sent back to the form.
                                    if (!EstaDentroDeCarpeta(Server.MapPath("~/Usuarios/Imagenes/"), Server.MapPath("~") + imagenes))
                                    {
                                        return RedirectToAction(institucionPremio.InstitucionPremioID == 0 ? "CrearNuevaInstituciónPremio" : "EditarInstitucionPremio", "InstitucionPremio", new { InsticionID = institucionPremio.InstitucionPremioID });
                                    }
                                    Directory.CreateDirectory(Server.MapPath("~") + imagenes);
                                    filePath = Path.Combine(imagenes, guid + extension);
                                    // Imagen keeps the site-relative path, and the physical path
                                    // is built by prefixing the application root.
                                    institucionPremio.Imagen = filePath;
                                    file.SaveAs(Server.MapPath("~") + filePath);
                                }
                                if (extension.ToUpper() == ".PDF" || extension.ToUpper() == ".DOC" || extension.ToUpper() == ".DOCX")
                                {
                                    var documentos = @"/Usuarios/Documentos/" + institucionPremio.Nombre;
                                    // Same folder check as for images, applied to the documents
                                    // folder.
                                    if (!EstaDentroDeCarpeta(Server.MapPath("~/Usuarios/Documentos/"), Server.MapPath("~") + documentos))
                                    {
                                        return RedirectToAction(institucionPremio.InstitucionPremioID == 0 ? "CrearNuevaInstituciónPremio" : "EditarInstitucionPremio", "InstitucionPremio", new { InsticionID = institucionPremio.InstitucionPremioID });
                                    }
                                    Directory.CreateDirectory(Server.MapPath("~") + documentos);
                                    filePath = Path.Combine(documentos, guid + extension);
                                    institucionPremio.Documento = filePath;
                                    file.SaveAs(Server.MapPath("~") + filePath);
                                }
                            }
                            else
                            {
                                return RedirectToAction(institucionPremio.InstitucionPremioID == 0 ? "CrearNuevaInstituciónPremio" : "EditarInstitucionPremio", "InstitucionPremio", new { InsticionID = institucionPremio.InstitucionPremioID });
                            }
                        }
                    }
                }
                catch (DataException)
                {
                    // Only a DataException is caught here; the entity is still saved after this
                    // error is recorded.
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                }

                // Set after the ownership check, so the saved record always belongs to the user
                // who posted it.
                institucionPremio.UserID = User.Identity.GetUserId();
                InstitucionPremioRepository.GuardarInstitucion(institucionPremio);
                PremioRepository.GetPremioGetById(institucionPremio.PremioID);
                GuiaPostulantes guiapostulantes = new GuiaPostulantes();
                InstitucionPremioRepository.Dispose();
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", institucionPremio.Nombre);
                // Redirecting to the owner's profile keeps a page refresh from posting the form
                // again.
                return RedirectToAction("Perfil", "InstitucionPremio", new { id = institucionPremio.UserID });
            }
            else
            {
                // there is something wrong with the data entered
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar la Guia");
                // The dropdown is rebuilt because ViewBag does not outlive the request.
                PremiosDropDownList(institucionPremio.PremioID);
                return View(institucionPremio);
            }

        }

        // Checks that a folder resolves inside its base folder
        private static bool EstaDentroDeCarpeta(string carpetaBase, string carpeta)
        {
            // Both paths are made absolute, stripped of trailing separators and given exactly one,
            // so a sibling such as ...\Imagenes2\ does not pass as inside ...\Imagenes\.
            var basePath = Path.GetFullPath(carpetaBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(carpeta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case is ignored in the comparison, so two paths that differ only in letter case
            // count as the same folder.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        // To manage dropdownlist Premio
        private void PremiosDropDownList(object PremioSeleccionado = null)
        {
            // Awards whose Estado is false are left out, and the rest are sorted by PremioID.
            var PremioQuery = PremioRepository.Premio.OrderBy(p => p.PremioID).Where(p => p.Estado != false);
            // Each option's value is PremioID and its text is Descripcion; PremioSeleccionado
            // picks the preselected option, or none when null.
            ViewBag.PremioID = new SelectList(PremioQuery, "PremioID", "Descripcion", PremioSeleccionado);
        }

        //DI

        //Instituciones Premios propiedades
        private IInstitucionPremioRepository InstitucionPremioRepository; //instituciones
        private readonly IPremioRepository PremioRepository; //Premio
        private readonly IGuiaRepository GuiaRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IGuiaPostulantesRepository GuiaPostulantesRepository; //Guiapostulantes    
        /// <summary>
        /// All five repositories arrive through the constructor, and the actions use only the
        /// fields stored here.
        /// </summary>
        public InstitucionPremioController(IInstitucionPremioRepository InstitucionRepo, IPremioRepository PremioRepo, IUsuariosRepository UsuarioRepo,
                                    IGuiaPostulantesRepository GuiaPostulantesRepo, IGuiaRepository GuiaRepo)
        {
            InstitucionPremioRepository = InstitucionRepo;
            PremioRepository = PremioRepo;
            UsuarioRepository = UsuarioRepo;
            GuiaPostulantesRepository = GuiaPostulantesRepo;
            GuiaRepository = GuiaRepo;
        }
    }
}
