/*
 * Serves list, create, edit and deactivate pages for prize-type records in the same way as
 * TipoDocumentoController, through the repository passed to the constructor. Index filters by
 * search text if any is given, sorts, loads all matches into memory and returns the requested page
 * of ten. The GET edit and create actions share the EditarTipoPremio view. The POST edit saves and
 * redirects to Index, with TempData carrying the status message.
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
public class TipoPremioController : Controller
{
    private ITipoPremioRepository tipopremioRepository;
    const int defaultPageSize = 10;
    public int PageSize = 4;

    public TipoPremioController(ITipoPremioRepository tipopremioRepo)
    {
        tipopremioRepository = tipopremioRepo;
    }

    public ViewResult Index(int? page, string Busqueda)
    {
        // The page value counts from one, the paged list from zero: page=2 gives index 1, and no
        // page gives 0.
        int pageIndex = page.HasValue ? page.Value - 1 : 0;
        if (Busqueda != null && page == null)
        {
           pageIndex = 0;
        }
        
        ViewBag.CurrentFilter = Busqueda;
        var userId = User.Identity.GetUserId();

        IOrderedQueryable<TipoPremio> objtipopremio = tipopremioRepository.TipoPremio.OrderBy(a => a.Descripcion);
        if (!String.IsNullOrEmpty(Busqueda))
        {
            // Upper-casing both sides makes the match case-insensitive; a filtered list is sorted
            // by descending description instead of ascending.
            objtipopremio = objtipopremio.Where(a => a.Descripcion.ToUpper().Contains(Busqueda.ToUpper())).OrderByDescending(a => a.Descripcion);
        }
        // ToList loads every match before paging, so each request reads the whole filtered set.
        return View(objtipopremio.ToList().ToPagedList<TipoPremio>(pageIndex, defaultPageSize));
    }
    public ViewResult EditarTipoPremio(int tipopremioID)
    {
        // Yields null when no record matches tipopremioID, and the view then receives a null
        // model.
        TipoPremio tipopremio = tipopremioRepository.TipoPremio.FirstOrDefault(p => p.TipoPremioID == tipopremioID);

        // Both dates show the current server time, not stored values.
        ViewBag.FechaCreada = DateTime.Now.ToString();
        ViewBag.FechaModificada = DateTime.Now.ToString();

        return View(tipopremio);
    }

    [HttpPost]
    public ActionResult EditarTipoPremio(TipoPremio tipopremio)
    {
        if (ModelState.IsValid)
        {
            tipopremioRepository.GuardarTipoPremio(tipopremio);
            TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", tipopremio.Descripcion);
            // Redirecting after the save, with TempData holding the message, lets Index show it on
            // the next request.
            return RedirectToAction("Index");
        }
        else
        {
            // there is something wrong with the data values
            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
            return View(tipopremio);
        }

    }

    public ViewResult CrearTipoPremio()
    {
        ViewBag.FechaCreada = DateTime.Now.ToString();
        ViewBag.FechaModificada = DateTime.Now.ToString();
        // Create opens the edit view with an empty entity.
        return View("EditarTipoPremio", new TipoPremio());
    }

    public ActionResult InactivarTipoPremio(int tipopremioID)
    {
        // ModelState reflects only the binding of tipopremioID here.
        if (ModelState.IsValid)
        {
            tipopremioRepository.InactivarTipoPremio(tipopremioID);
            TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", tipopremioID);
        }
        else
        {
            // there is something wrong with the data values
            TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", tipopremioID);
        }

        return RedirectToAction("Index");
    
    }
}
}
