/*
 * Handles sign-in, sign-out and self-registration with ASP.NET Identity. The POST Login checks the
 * name and password and sends inactive accounts to the Inactivo page. It then issues an
 * ApplicationCookie identity and redirects only to a local return URL. Register sets the role,
 * Aspirante and IsActive from the postulante flag before creating the user, and LogOff clears both
 * cookie types and the session.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Needed because Global.asax adds AuthorizeAttribute to every action; without it the login and
    /// register pages would themselves redirect to the login page.
    /// </summary>
    [AllowAnonymous]
    public class AccountController : Controller
    {
        private ApplicationUserManager UserManager
        {
            // Resolved on each access from the request's OWIN context, where Startup registered
            // one manager per request.
            get { return HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>(); }
        }

        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Login(string UserName, string Password, string returnUrl)
        {
            var user = await UserManager.FindByNameAsync(UserName ?? "");
            // Unknown names and wrong passwords get the same message, so the page does not reveal
            // which check failed.
            if (user == null || !await UserManager.CheckPasswordAsync(user, Password ?? ""))
            {
                ViewBag.ReturnUrl = returnUrl;
                ModelState.AddModelError("", "Usuario o contraseña incorrectos.");
                return View();
            }
            // Checked only after the password succeeds, so an inactive account, such as an
            // evaluator registered as aspirante, reaches the Inactivo page and never receives a
            // cookie.
            if (!user.IsActive)
                return RedirectToAction("Inactivo");
            // This authentication type must match the "ApplicationCookie" type configured in
            // Startup, or the cookie middleware would not write this identity.
            var identity = await UserManager.CreateIdentityAsync(user, "ApplicationCookie");
            HttpContext.GetOwinContext().Authentication.SignIn(new AuthenticationProperties { IsPersistent = false }, identity);
            // IsLocalUrl rejects absolute URLs to other hosts. A null or empty returnUrl also
            // fails the check and falls back to Home/Index.
            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Index", "Home");
        }

        public ActionResult LogOff()
        {
            HttpContext.GetOwinContext().Authentication.SignOut("ApplicationCookie", "ExternalCookie");
            // Discards the server-side session data as well, so nothing from this user carries
            // into the next sign-in on the same browser.
            Session.Abandon();
            return RedirectToAction("Login");
        }

        public ActionResult Register(string identificador, string mensaje)
        {
            // The postulante form is chosen when either value equals "postulante"; for example
            // ?mensaje=postulante gives true, and any other value gives false.
            ViewBag.postulante = identificador == "postulante" || mensaje == "postulante";
            return View();
        }

        // A postulante registers for its institution; anyone else registers as an aspiring evaluator,
        // inactive until the coordination accepts the application (Evaluador/AceptarEvaluador).
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Register(ApplicationUser usuario, string Password, bool postulante = false)
        {
            // When the form does not send the flag it defaults to false, so the user becomes an
            // external evaluator marked Aspirante and inactive.
            usuario.Role = postulante ? "POSTULANTE" : "EVALUADOR-EXTERNO";
            usuario.Aspirante = !postulante;
            usuario.IsActive = postulante;
            var result = await UserManager.CreateAsync(usuario, Password ?? "");
            if (!result.Succeeded)
            {
                // The flag is put back into ViewBag so the view redisplays the same variant next
                // to the Identity errors.
                ViewBag.postulante = postulante;
                foreach (var error in result.Errors)
                    ModelState.AddModelError("", error);
                return View(usuario);
            }
            // Only postulantes are added to a role here; evaluators keep just the Role property
            // value.
            if (postulante)
                await UserManager.AddToRoleAsync(usuario.Id, usuario.Role);
            TempData["message"] = "Usuario registrado.";
            return RedirectToAction("Login");
        }

        public ActionResult Inactivo()
        {
            return View();
        }
    }
}
