/*
 * Manages identity roles through list, create, edit, details and delete actions. The index reads
 * roles straight from the Entity Framework context. The other data actions go through the role
 * manager, which comes from the constructor or, failing that, from the OWIN context of the current
 * request. Role names are upper-cased before they are created or updated, and each POST action
 * ends with a redirect to the index.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace ProyectoCalidad.WebUI.Controllers
{
    public class RoleController : Controller
    {
        private ApplicationRoleManager _roleManager;
        private EFDbContext db = new EFDbContext();

        public RoleController()
        {
        }

        public RoleController(ApplicationRoleManager roleManager)
        {
            RoleManager = roleManager;
        }

        public ApplicationRoleManager RoleManager
        {
            get
            {
                // With the parameterless constructor the field stays null, so each access resolves
                // the manager from the OWIN context of the current request. This needs
                // HttpContext, so it only works while a request is being handled.
                return _roleManager ?? HttpContext.GetOwinContext().Get<ApplicationRoleManager>();
            }
            private set
            {
                _roleManager = value;
            }
        }


        // GET: Role
        public ActionResult Index()
        {
            // Each role from the database is wrapped in a view model, and ToList runs the query
            // before the loop starts.
            List<RoleViewModel> listaRoles = new List<RoleViewModel>();

            foreach (var role in db.Roles.ToList())
            {

                listaRoles.Add(new RoleViewModel(role));
            }

            return View(listaRoles);
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        public async Task<ActionResult> Create(RoleViewModel model)
        {
            //Se guarda el nombre del Rol con letras mayúsculas.
            string nombreRol = model.Nombre.ToUpper();


            //Se crea un nuevo objeto rol.
            ApplicationRole role = new ApplicationRole { Name = nombreRol };

            //El nuevo rol se agrega a la lista de roles en la bd.
            await RoleManager.CreateAsync(role);


            return RedirectToAction("index");
        }

        /// <summary>
        /// The success flag is bound from the request, defaults to false, and reaches the view
        /// through ViewBag.
        /// </summary>
        public async Task<ActionResult> Edit(string id, bool success = false)
        {
            ViewBag.success = success;
            ApplicationRole role = await RoleManager.FindByIdAsync(id);

            return View(new RoleViewModel(role));
        }

        /// <summary>
        /// Builds a new role object carrying the posted Id and the upper-cased name, so "editor"
        /// becomes "EDITOR". It hands that object to the manager as an update rather than loading
        /// the stored role first.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Edit(RoleViewModel model)
        {
            //Se guarda el nombre del Rol con letras mayúsculas.
            string nombreRol = model.Nombre.ToUpper();


            //Se crea un nuevo objeto rol.
            ApplicationRole role = new ApplicationRole { Id = model.Id, Name = nombreRol };

            //El rol se actualiza en la bd.
            await RoleManager.UpdateAsync(role);


            return RedirectToAction("index");
        }

        public async Task<ActionResult> Details(string id)
        {


            ApplicationRole role = await RoleManager.FindByIdAsync(id);

            return View(new RoleViewModel(role));
        }

        public async Task<ActionResult> Delete(string id)
        {
            var rol = await RoleManager.FindByIdAsync(id);


            return View(new RoleViewModel(rol));
        }


        /// <summary>
        /// Looks the role up by Id again and deletes that stored instance; the GET Delete action
        /// only shows the confirmation view.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> DeleteConfirmed(string Id)
        {
            ApplicationRole role = await RoleManager.FindByIdAsync(Id);

            await RoleManager.DeleteAsync(role);


            return RedirectToAction("index");
        }


    }
}
