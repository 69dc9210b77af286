using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Infrastructure
{
    /// <summary>
    /// Keeps applicants (role POSTULANTE) out of the back office: they are sent to Account/Inactivo.
    /// </summary>
    public class UnauthorizedPostulanteAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.User.IsInRole("POSTULANTE"))
                filterContext.Result = new RedirectResult(new UrlHelper(filterContext.RequestContext).Action("Inactivo", "Account"));
        }
    }
}
