/*
 * An MVC controller that lists, edits, creates and inactivates applicant document records through
 * an injected repository. Index takes every record ordered by Documento descending, can filter it
 * by a case-insensitive substring, and pages the loaded list ten items at a time. The edit and
 * create actions fill three ViewBag dropdowns and then render the shared
 * EditarPorstulanteDocumentos view. The post action saves through the repository or shows that
 * view again, and status messages reach the next request through TempData.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class PostulanteDocumentosController : Controller
    {
        /// <summary>
        /// Set only by the constructor, and every action reads data through it.
        /// </summary>
        private IPostulanteDocumentosRepository postulanteDocumentosRepository;
        /// <summary>
        /// Index uses this constant as its page size.
        /// </summary>
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        #region constructors

        public PostulanteDocumentosController(IPostulanteDocumentosRepository postulanteDocumentosRepo)
        {
            postulanteDocumentosRepository = postulanteDocumentosRepo;
        }
        #endregion


        public ViewResult Index(int? page, string Busqueda)
        {


            int myPage;

            // The incoming page number is one-based and is turned into a zero-based index, so
            // page=3 gives myPage 2 and a missing page gives 0.
            myPage = page.HasValue ? page.Value - 1 : 0;

            if (Busqueda != null && page == null)
            {
                myPage = 0;
            }


            // Stored so the view can carry the search text into its paging links.
            ViewBag.CurrentFilter = Busqueda;


            string userId = User.Identity.GetUserId();

            // The query stays deferred until ToList, so the search filter below becomes part of
            // it.
            var Resultados = (from r in postulanteDocumentosRepository.PostulanteDocumentos.OrderByDescending(a => a.Documento)
                              select r);


            if (!String.IsNullOrEmpty(Busqueda))
            {
                // Both sides are uppercased so the match ignores case; a search for "acta" also
                // matches a Documento containing "ACTA".
                Resultados = Resultados.Where(a => a.Documento.ToUpper().Contains(Busqueda.ToUpper()))
                                       .OrderByDescending(a => a.Documento);
            }


            // ToList loads all matching rows first, then ToPagedList takes one page from them
            // using the zero-based myPage and ten items per page.
            return View(Resultados.ToList().ToPagedList(myPage, defaultPageSize));
        }



        public ViewResult EditarPorstulanteDocumentos(int porstulanteDocumentosID)
        {
            // busca el registros por el id osea el principal

            PostulanteDocumentos postulanteDocumentos = postulanteDocumentosRepository.PostulanteDocumentos
            .FirstOrDefault(p => p.PostulanteDocumentoID == porstulanteDocumentosID);

            // Both dates show the current server time as text rather than values read from the
            // record.
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // Each dropdown gets the record's current ID so that option is preselected.
            PoblarTipoDocumentoDropDownList(postulanteDocumentos.TipoDocumentoID);
            PoblarPostulantesDropDownList(postulanteDocumentos.PostulanteID);
            PoblarPremioDropDownList(postulanteDocumentos.PremioID);
            return View(postulanteDocumentos);

        }


        [HttpPost]
        public ActionResult EditarCriterio(PostulanteDocumentos postulanteDocumento)
        {


            // ViewBag does not carry over between requests, so the dropdowns are rebuilt here
            // before saving or showing the form again.
            if (ModelState.IsValid)
            {
                PoblarTipoDocumentoDropDownList(postulanteDocumento.TipoDocumentoID);
                PoblarPostulantesDropDownList(postulanteDocumento.PostulanteID);
                PoblarPremioDropDownList(postulanteDocumento.PremioID);
                PoblarPremioDropDownList(postulanteDocumento.PremioID);
                //guarda la actualizacion     
                postulanteDocumentosRepository.GuardarPostulanteDocumento(postulanteDocumento);
                // TempData keeps the message through the redirect to Index.
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", postulanteDocumento.PostulanteDocumentoID);
                return RedirectToAction("Index");
            }
            else
            {   // hay un error de modelo            
                PoblarTipoDocumentoDropDownList(postulanteDocumento.TipoDocumentoID);
                PoblarPostulantesDropDownList(postulanteDocumento.PostulanteID);
                PoblarPremioDropDownList(postulanteDocumento.PremioID);
                TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
                // Shows the edit view again with the posted entity so the user's input is kept.
                return View("EditarPorstulanteDocumentos", postulanteDocumento);
            }

        }


        public ViewResult CrearPostulanteDocumento()
        {
            PoblarTipoDocumentoDropDownList();
            PoblarPostulantesDropDownList();
            PoblarPremioDropDownList();

            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            // Reuses the edit view with an empty entity, and no dropdown option is preselected.
            return View("EditarPorstulanteDocumentos", new PostulanteDocumentos());
        }


        //Metodo que no elimina, inactiva el registro a la base de datos...
        public ActionResult InactivarPostulanteDocumento(int postulanteDocumentoID)
        {
            // Only the route ID is bound here, so ModelState reflects just that value.
            if (ModelState.IsValid)
            {
                postulanteDocumentosRepository.InactivarPostulanteDocumento(postulanteDocumentoID);

                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente",
                    postulanteDocumentoID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada",
                    postulanteDocumentoID);
            }
            return RedirectToAction("Index");
        }


        #region DROPDOWNLIST
        /// <summary>
        /// Lists only types whose Estado is true, sorted by Descripcion. It uses TipoDocumentoID as
        /// the value and Descripcion as the text, and the passed value marks the selected option.
        /// </summary>
        private void PoblarTipoDocumentoDropDownList(object tipoDocumentoSeleccionado = null)
        {
            var TipoDocumentosQuery = from a in postulanteDocumentosRepository.TipoDocumento
                                 .Where(e => e.Estado == true)
                                 .OrderBy(e => e.Descripcion)
                                      select a;

            ViewBag.TipoDocumentoID = new SelectList(TipoDocumentosQuery, "TipoDocumentoID", "Descripcion", tipoDocumentoSeleccionado);
        }

        /// <summary>
        /// Unlike the other two lists, this one has no Estado filter and is ordered by
        /// InstitucionPostulanteID, with InstitucionNombre as the text.
        /// </summary>
        private void PoblarPostulantesDropDownList(object postulanteSeleccionado = null)
        {
            var PostulantesQuery = from a in postulanteDocumentosRepository.Postulantes
                                 .OrderBy(e => e.InstitucionPostulanteID)
                                   select a;

            ViewBag.PostulantesID = new SelectList(PostulantesQuery, "InstitucionPostulanteID", "InstitucionNombre", postulanteSeleccionado);
        }

        /// <summary>
        /// Active prizes only, sorted by Descripcion, with PremioID as each option's value.
        /// </summary>
        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var PremiosQuery = from a in postulanteDocumentosRepository.Premio
                                   .Where(e => e.Estado == true)
                                 .OrderBy(e => e.Descripcion)
                               select a;

            ViewBag.PremioID = new SelectList(PremiosQuery, "PremioID", "Descripcion", premioSeleccionado);
        }
        #endregion


    }
}
