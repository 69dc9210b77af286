/*
 * Declares an empty base controller that adds nothing to the MVC Controller it derives from.
 */
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using PusherServer;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class ApplicationBaseController : Controller
    {
    }
}
