/*
 * Serves list, create, edit and deactivate pages for document-type records through the repository
 * passed to the constructor. Index reads all records, filters them by search text if any is given,
 * sorts them, then loads them and cuts out one page of ten. The GET edit and create actions both
 * render the EditarTipoDocumento view, create with a new empty entity. The POST edit saves through
 * the repository and redirects to Index, and TempData carries a status message across that
 * redirect.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using ProyectoCalidad.WebUI.Models;

namespace ProyectoCalidad.WebUI.Controllers
{
public class TipoDocumentoController : Controller
{
    private ITipoDocumentoRepository tipodocumentoRepository;
    const int defaultPageSize = 10;
    public int PageSize = 4;

    public TipoDocumentoController(ITipoDocumentoRepository tipodocumentoRepo)
    {
        tipodocumentoRepository = tipodocumentoRepo;
    }

    public ViewResult Index(int? page, string Busqueda)
    {
        // The page query value counts from one, while the paged list counts from zero: page=3
        // gives index 2, and no page gives 0.
        int pageIndex = page.HasValue ? page.Value - 1 : 0;
        if (Busqueda != null && page == null)
        {
           pageIndex = 0;
        }
        
        // Keeps the search text available to the view after the request.
        ViewBag.CurrentFilter = Busqueda;
        var userId = User.Identity.GetUserId();

        IOrderedQueryable<TipoDocumento> objTipoDocumento = tipodocumentoRepository.TipoDocumento.OrderBy(a => a.Descripcion);
        if (!String.IsNullOrEmpty(Busqueda))
        {
            // Upper-casing both sides makes the match case-insensitive, so "ced" matches "Cedula";
            // when filtered, the order switches to descending description.
            objTipoDocumento = objTipoDocumento.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.Descripcion);
        }
        // ToList runs the query and loads every matching row into memory, and only then is one
        // page of defaultPageSize items taken at pageIndex.
        return View(objTipoDocumento.ToList().ToPagedList<TipoDocumento>(pageIndex, defaultPageSize));
    }
    public ViewResult EditarTipoDocumento(int tipoDocumentoID)
    {
        // FirstOrDefault yields null when no record has this ID, and the view then gets a null
        // model.
        TipoDocumento tipodocumento = tipodocumentoRepository.TipoDocumento.FirstOrDefault(p => p.TipoDocumentoID == tipoDocumentoID);

        // Both dates are the server's current time at render, not values read from the entity.
        ViewBag.FechaCreada = DateTime.Now.ToString();
        ViewBag.FechaModificada = DateTime.Now.ToString();

        return View(tipodocumento);
    }

    [HttpPost]
    public ActionResult EditarTipoDocumento(TipoDocumento tipoDocumento)
    {
        if (ModelState.IsValid)
        {
            tipodocumentoRepository.GuardarTipoDocumento(tipoDocumento);
            // TempData keeps this message through the redirect so Index can show it once.
            TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", tipoDocumento.Descripcion);
            return RedirectToAction("Index");
        }
        else
        {
            // there is something wrong with the data values
            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
            // Redisplays the posted values so the user can correct them without retyping.
            return View(tipoDocumento);
        }

    }

    public ViewResult CrearTipoDocumento()
    {
        ViewBag.FechaCreada = DateTime.Now.ToString();
        ViewBag.FechaModificada = DateTime.Now.ToString();
        // Reuses the edit view with a blank entity instead of a separate create view.
        return View("EditarTipoDocumento", new TipoDocumento());
    }

    public ActionResult InactivarTipoDocumento(int tipoDocumentoID)
    {
        // The only bound input here is tipoDocumentoID, so the repository is called whenever that
        // ID bound without errors.
        if (ModelState.IsValid)
        {
            tipodocumentoRepository.InactivarTipoDocumento(tipoDocumentoID);
            TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", tipoDocumentoID);
        }
        else
        {
            // there is something wrong with the data values
            TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", tipoDocumentoID);
        }

        return RedirectToAction("Index");
    
    }
}
}
