/*
 * Lists, edits and saves public institutions (Organismo records), and supplies the dropdown data
 * and cascading partial lists that the edit form uses. Index loads every institution and can pass
 * a status code to the view through TempData. The GET edit action loads one record and fills
 * ViewBag select lists. The POST edit action rejects RNC or centre-code clashes with other
 * records, finds or creates the linked official, stamps the current user, saves, and redirects to
 * Index with "guardado". The private dropdown helpers write only to ViewBag, so each edit action
 * calls them before returning its view.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using System.Data;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using System.Data.SqlClient;


namespace ProyectoCalidad.WebUI.Controllers
{
    public class OrganismoController : Controller
    {
        IInstitucionPublicaRepository InstitucionPublicaRepository;
        IFuncionariosRepository FuncionarioRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IProvinciaRepository ProvinciaRepository;
        private readonly IDireccionRegionalRepository DireccionRegionalRepository;
        private readonly IDistritoEducativoRepository DistritoEducativoRepository;
        private readonly IMunicipioRepository MunicipioRepository;
        private readonly ISRSRepository SRSRepository;
        private readonly IDPSRepository DPSRepository;
        private const string pais = "República Dominicana";
        

        /// <summary>
        /// Every repository arrives through the constructor. ProvinciaRepository and
        /// MunicipioRepository are each assigned twice, so the later assignment is the one kept:
        /// ProvinciaRepository ends up holding provinciaRepositoryrovin.
        /// </summary>
        public OrganismoController(IInstitucionPublicaRepository institucionPublicaRepository, IProvinciaRepository provinciaRepository, IMunicipioRepository municipioRepository, IFuncionariosRepository funcionarioRepository, IInstitucionPostulanteRepository institucionPostulanteRepository, IProvinciaRepository provinciaRepositoryrovin, IDireccionRegionalRepository direccionRegionalRepository, IDistritoEducativoRepository distritoEducativoRepository, ISRSRepository srsRepository, IDPSRepository dpsRepository)
        {
            this.InstitucionPublicaRepository = institucionPublicaRepository;
            this.ProvinciaRepository = provinciaRepository;
            this.MunicipioRepository = municipioRepository;
            this.FuncionarioRepository = funcionarioRepository;
            this.InstitucionPostulanteRepository = institucionPostulanteRepository;
            this.ProvinciaRepository = provinciaRepositoryrovin;
            this.DistritoEducativoRepository = distritoEducativoRepository;
            this.DireccionRegionalRepository = direccionRegionalRepository;
            this.MunicipioRepository = municipioRepository;
            this.SRSRepository = srsRepository;
            this.DPSRepository = dpsRepository;

        }

      

        /// <summary>
        /// mensaje carries a status code from redirects in this controller, such as
        /// "institucionNoExiste" or "guardado". It is copied to TempData only when it is non-empty,
        /// and both branches return the same full list.
        /// </summary>
        public ActionResult Index(string mensaje)
        {
           
            var instituciones = InstitucionPublicaRepository.Instituciones.ToList();
            if(!string.IsNullOrEmpty(mensaje))
            {
                TempData["mensaje"] = mensaje;
                return View(instituciones);
            }
            else
                return View(instituciones);
        }

        public ActionResult EditarOrganismo(int OrganismoId)
        {
            var InstitucionDB = InstitucionPublicaRepository.GetInstitucionById(OrganismoId);

            // The record found here is looked up a second time by its own OrganismoID. If either
            // lookup returns null, the user goes back to Index with the code
            // "institucionNoExiste".
            if(InstitucionDB == null)
            {
                return RedirectToAction("Index", new { mensaje = "institucionNoExiste" });
            }

            var organismo = InstitucionPublicaRepository.GetInstitucionById(InstitucionDB.OrganismoID);

            if(organismo == null)
            {
                return RedirectToAction("Index", new { mensaje = "institucionNoExiste" } );
            }

            

            // Each dropdown preselects the record's current value. The distrito list is not built
            // here; GetDistritosEducativosList supplies it on demand.
            ProvinciaDropDownList(organismo.ProvinciaID);
            MunicipioDropDownList(organismo.MunicipioId);
            DireccionRegionalDropDownList(organismo.DireccionRegionalID);
            SRSDropDownList(organismo.SRSID);
            DPSDropDownList(organismo.DPSID);

            ViewBag.editarTitle = "Formulario para editar la institución";

            return View("EditarOrganismo", organismo);

        }

        [HttpPost]
        public ActionResult EditarOrganismo(Organismo organismo)
        {
            ViewBag.editar = "Editar";

                // An RNC clash counts only when the posted RNC is non-null and a stored record
                // with that RNC has a different OrganismoID. For example, saving record 5 with its
                // own RNC finds record 5 and passes.
                var instDB = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.RNC == organismo.RNC);

                if (instDB != null && organismo.RNC != null && instDB.OrganismoID != organismo.OrganismoID)
                {
                    TempData["mensaje"] = "existe";
                    ViewBag.mensaje = "Una institucíon con este numero de RNC: " + organismo.RNC + " ya existe";
                    // TempData["mensaje"] = "existe" is kept for the next request, and the user is
                    // sent to Account/Register with mensaje "postulante".
                    return RedirectToAction("Register", "Account", new { mensaje = "postulante" });
                }

                // The centre code gets the same rule as the RNC: a clash needs a non-null code
                // owned by a different OrganismoID.
                var instDB2 = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.CodigoCentroEducativo == organismo.CodigoCentroEducativo);

                if (instDB2 != null && organismo.CodigoCentroEducativo != null && instDB2.OrganismoID != organismo.OrganismoID)
                {
                    TempData["mensaje"] = "existe";

                    ViewBag.mensaje = "Una institucíon con este código: " + organismo.CodigoCentroEducativo + " ya existe";

                    return RedirectToAction("Register", "Account", new { mensaje = "postulante" });
                }

                // Both duplicate checks run before model validation, so a clash redirects even
                // when the form is otherwise invalid.
                if (ModelState.IsValid)
                {


                
                    // Officials are matched on the exact pair of Nombre and Apellidos, and the
                    // first match is reused. When there is no match, a new Funcionario is built
                    // from the form fields, with FullName as name plus a space plus surname.
                    var funcionarioDB = FuncionarioRepository.Funcionarios.FirstOrDefault(x => x.Nombre == organismo.FuncionarioNombre && x.Apellidos == organismo.FuncionarioApellido);

                    if (funcionarioDB == null)
                    {
                        Funcionario funcionario = new Funcionario
                        {
                            Apellidos = organismo.FuncionarioApellido,
                            Cargo = organismo.FuncionarioCargo,
                            FullName = organismo.FuncionarioNombre + " " + organismo.FuncionarioApellido,
                            Nombre = organismo.FuncionarioNombre

                        };
                        FuncionarioRepository.GuardarFuncionario(funcionario);

                        // FuncionarioID is read from the same object after GuardarFuncionario, so
                        // the link uses whatever key the save left on it.
                        organismo.FuncionarioID = funcionario.FuncionarioID;


                    }
                    else
                    {
                        organismo.FuncionarioID = funcionarioDB.FuncionarioID;
                    }


                    // A nonzero OrganismoID marks an existing record, which gets the current user
                    // as last modifier. Zero marks a new record, which gets the current user as
                    // creator. For example, OrganismoID 12 sets UsuarioUltModificacion, and 0 sets
                    // UsuarioID.
                    if (organismo.OrganismoID != 0)
                        organismo.UsuarioUltModificacion = User.Identity.GetUserId();
                    else
                        organismo.UsuarioID = User.Identity.GetUserId();


                    InstitucionPublicaRepository.GuardarInstitucionPublica(organismo);

                    string mensaje = "guardado";

                    return RedirectToAction("Index", new { mensaje });


                }

            // This point is reached only when model validation fails. The dropdowns are rebuilt
            // from the posted values so that the redisplayed form keeps the user's selections.
            ProvinciaDropDownList(organismo.ProvinciaID);
            MunicipioDropDownList(organismo.MunicipioId);
            DireccionRegionalDropDownList(organismo.DireccionRegionalID);
            SRSDropDownList(organismo.SRSID);
            DPSDropDownList(organismo.DPSID);

            ViewBag.editarTitle = "Formulario para editar la institución";

            return View("EditarOrganismo", organismo);



        }

        [AllowAnonymous]
        public ActionResult GetMunicipioList(int? provinciaId, object MunicipioSeleccionado = null)
        {
            // Filters municipios to the given province. MunicipioSeleccionado preselects an entry
            // in the list the partial renders.
            var Municipios = MunicipioRepository.Municipios.Where(x => x.ProvinciaID == provinciaId).ToList();

          
            ViewBag.MunicipiosList = new SelectList(Municipios, "MunicipioId", "MunicipioNombre", MunicipioSeleccionado);

            return PartialView("_MostrarMunicipios");

        }

        private void MunicipioDropDownList(object municipioSeleccionado = null)
        {
            // Unlike GetMunicipioList, this builds the list from all municipios with no province
            // filter, ordered by name.
            var municipioQuery = from d in MunicipioRepository.Municipios
                                 orderby d.MunicipioNombre
                                 select d;

            ViewBag.MunicipioID = new SelectList(municipioQuery, "MunicipioID", "MunicipioNombre", municipioSeleccionado);

        }

        private void DireccionRegionalDropDownList(object DireccionRegionalSeleccionada = null)
        {
            // Regional offices are ordered by Codigo rather than by their displayed Nombre.
            var DireccionRegional = from d in DireccionRegionalRepository.DireccionesRegionales
                                   orderby d.Codigo
                                   select d;

            ViewBag.DireccionRegionalID = new SelectList(DireccionRegional, "DireccionRegionalID",
                                       "Nombre", DireccionRegionalSeleccionada);
        }

        [AllowAnonymous]
        public ActionResult GetDistritosEducativosList(int DireccionRegionalID, object DistritoEducativoSeleccionado = null)
        {
            var direccion = DireccionRegionalRepository.GetDireccionRegionalByID(DireccionRegionalID);
            // A distrito belongs to a regional office when its CodigoPadre equals the office's
            // Codigo, not its ID. For example, an office whose Codigo is X lists the distritos
            // whose CodigoPadre is X, sorted by name.
            var distritos = DistritoEducativoRepository.DistritosEducativos.Where(x => x.CodigoPadre == direccion.Codigo).OrderBy(x => x.Nombre).ToList();

            ViewBag.DistritosList = new SelectList(distritos, "DistritoEducativoID", "Nombre", DistritoEducativoSeleccionado);

            return PartialView("_MostrarDistritosEducativos");
        }


        private void SRSDropDownList(object SRSSeleccionada = null)
        {
            // SRS entries are ordered and shown by establishment name, and each keeps SRSID as its
            // value.
            var SRS = from s in SRSRepository.SRS
                      orderby s.NombreEstablecimiento
                      select s;

            ViewBag.SRSID = new SelectList(SRS, "SRSID",
                                       "NombreEstablecimiento", SRSSeleccionada);
        }

        private void DPSDropDownList(object DPSSeleccionada = null)
        {
            // DPS entries follow the same pattern as SRS: ordered and shown by establishment name,
            // with DPSID as the value.
            var DPS = from s in DPSRepository.DPS
                      orderby s.NombreEstablecimiento
                      select s;

            ViewBag.DPSID = new SelectList(DPS, "DPSID",
                                       "NombreEstablecimiento", DPSSeleccionada);
        }

        private void ProvinciaDropDownList(object ProvinciaSeleccionada = null)
        {
            // Provinces are ordered by the Provincia property, while the list shows Nombre and
            // posts ProvinciaID.
            var ProvinciasQuery = from c in ProvinciaRepository.Provincias
                                  orderby c.Provincia
                                  select c;

            ViewBag.ProvinciaID = new SelectList(ProvinciasQuery, "ProvinciaID",
                                       "Nombre", ProvinciaSeleccionada);
        }
    }
}
