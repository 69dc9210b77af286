/*
 * Lists CargoComite records and serves one form for both creating and editing them.
 * CrearNuevoCargoComite renders the EditarCargoComite view with a blank record, and the GET
 * EditarCargoComite renders it with a record loaded by id. The POST sets UltimaActualizacion to
 * the current time and, if valid, saves through GuardarCargoComite and returns to Index.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Abstract;
using System.Collections.Generic;
using ProyectoCalidad.Domain.Concrete;
using System.Data.Entity;
using Microsoft.AspNet.Identity;

namespace ProyectoCalidad.WebUI.Controllers
{
    
    public class CargoComiteController : Controller
    {
        private readonly ICargoComiteRepository cargoComiteRepository;  
        public CargoComiteController(ICargoComiteRepository cargoComiteRepo) {
            cargoComiteRepository = cargoComiteRepo;
        }

        public ActionResult Index()
        {
            List<CargoComite> lista = cargoComiteRepository.CargoComite.ToList();
            return View(lista);
        }
        //Con esto puedo hacer la rutina de crear
        public ActionResult CrearNuevoCargoComite()
        {
            CargoComite cargoComiteEditar = new CargoComite();
            return View("EditarCargoComite", cargoComiteEditar);
        }
        public ActionResult EditarCargoComite(int CargoComiteID)
        {

            CargoComite cargoComiteEditar = cargoComiteRepository.GetCargoComiteById(CargoComiteID);
            return View(cargoComiteEditar);

        }

        [HttpPost]
        public ActionResult EditarCargoComite(CargoComite cargoComite)
        {   
            // Any posted UltimaActualizacion value is removed from validation because the server
            // overwrites it next. Otherwise a blank or unparsable value would make ModelState
            // invalid.
            ModelState.Remove("UltimaActualizacion");
            //CONSEGUIR EL DATETYME DE FAL FECHA ACTUAL Y GUARDARLO
            
            cargoComite.UltimaActualizacion = DateTime.Now;

            if (ModelState.IsValid)
            {
               
                cargoComiteRepository.GuardarCargoComite(cargoComite);
                
                
                return RedirectToAction("Index");

            }
            else
            {
                // An invalid form is shown again with the values the user entered.
                return View("EditarCargoComite", cargoComite);
            }
        }
    }
}
