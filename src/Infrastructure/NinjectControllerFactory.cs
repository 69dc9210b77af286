/*
 * Lets the ASP.NET MVC pipeline create controllers through a Ninject kernel, so controller
 * constructors that take repository interfaces get the EF-prefixed classes bound here. The
 * constructor builds the kernel and registers every binding before the factory serves any request.
 * For each request MVC passes the resolved controller type to GetControllerInstance, and the
 * kernel builds that controller and its repository arguments. The kernel is the factory's only
 * state and lives as long as the factory.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using Ninject;
using System.Web.Mvc;
using System.Web.Routing;

namespace ProyectoCalidad.WebUI.Infrastructure
{
    public class NinjectControllerFactory : DefaultControllerFactory
    {
        /// <summary>
        /// Holds the interface-to-class map; every controller and repository built by this factory
        /// comes from this one kernel.
        /// </summary>
        private IKernel ninjectKernel;
        public NinjectControllerFactory()
        {
            ninjectKernel = new StandardKernel();
            // Bindings must be in place before the first resolve, because Ninject cannot build an
            // interface-typed constructor parameter that has no binding and fails activation
            // instead.
            AddBindings();
        }
        /// <summary>
        /// Overrides only how the instance is built; finding the controller type from the route
        /// stays with the base factory.
        /// </summary>
        protected override IController GetControllerInstance(RequestContext requestContext, System.Type controllerType)
        {
            // A null type means no controller class was found for the request, so null is returned
            // rather than asking the kernel to build a null type; otherwise the kernel creates a
            // new controller and fills its constructor from the bindings.
            return controllerType == null ? null : (IController)ninjectKernel.Get(controllerType);
        }
        private void AddBindings()
        {
            // No scope is set on any binding, so Ninject's default transient scope applies: each
            // resolve, and so each controller, gets its own new repository instance.
            ninjectKernel.Bind<IAgendasRepository>().To<EFAgendasRepository>();
            ninjectKernel.Bind<ICriteriosRepository>().To<EFCriteriosRepository>();
            ninjectKernel.Bind<IEjemplosRepository>().To<EFEjemplosRepository>();
            ninjectKernel.Bind<IEquiposRepository>().To<EFEquiposRepository>();
            ninjectKernel.Bind<IGuiaDetalleRepository>().To<EFGuiaDetalleRepository>();
            ninjectKernel.Bind<IGuiaPostulantesRepository>().To<EFGuiaPostulantesRepository>();
            ninjectKernel.Bind<IGuiaPostulantePuntuacionRepository>().To<EFGuiaPostulantePuntuacionRepository>();
            ninjectKernel.Bind<IGuiaRepository>().To<EFGuiaRepository>();
            ninjectKernel.Bind<IPersonasRepository>().To<EFPersonasRepository>();
            ninjectKernel.Bind<IInstitucionPostulanteRepository>().To<EFInstitucionPostulanteRepository>();
            ninjectKernel.Bind<IPostulanteAgendaRepository>().To<EFPostulanteAgendaRepository>();
            ninjectKernel.Bind<IPostulanteDocumentosRepository>().To<EFPostulanteDocumentosRepository>();
            ninjectKernel.Bind<IPremioPersonasRepository>().To<EFPremioPersonasRepository>();
            ninjectKernel.Bind<IPremioRepository>().To<EFPremioRepository>();
            ninjectKernel.Bind<ISubCriterioRepository>().To<EFSubCriterioRepository>();
            ninjectKernel.Bind<ITipoDocumentoRepository>().To<EFTipoDocumentoRepository>();
            ninjectKernel.Bind<ITipoPremioRepository>().To<EFTipoPremioRepository>();
            ninjectKernel.Bind<IEstadoActividadRepository>().To<EFEstadoActividadRepository>();
            ninjectKernel.Bind<IUsuariosRepository>().To<EFUsuariosRepository>();
            ninjectKernel.Bind<ICalendarioRepository>().To<EFCalendarioRepository>();
            ninjectKernel.Bind<IInstitucionPremioRepository>().To<EFInstitucionPremioRepository>();
            ninjectKernel.Bind<IEventoCategoriaRepository>().To<EFEventoCategoriaRepository>();
            ninjectKernel.Bind<ITipoIdentificacionRepository>().To<EFTipoIdentificacionRepository>();
            ninjectKernel.Bind<ICargoComiteRepository>().To<EFCargoComiteRepository>();
            ninjectKernel.Bind<IEvaluadorPremioRepository>().To<EFEvaluadorPremioRepository>();
            ninjectKernel.Bind<IEquipoEvaluadorRepository>().To<EFEquipoEvaluadorRepository>();
            ninjectKernel.Bind<IMemoriaGuiaPostulanteRepository>().To<EFMemoriaGuiaPostulanteRepository>();
            // The pairing is set only by these lines, not by the names, so a class whose name
            // differs from its interface, as here, still binds correctly; check the exact class
            // name when adding or editing an entry.
            ninjectKernel.Bind<IEvidenciasRepository>().To<EFEvidenciaRepository>();
            ninjectKernel.Bind<IJuradoRepository>().To<EFJuradoRepository>();
            // Each interface is bound once in this list; a second binding for the same interface
            // would make Ninject fail when a constructor asks for a single instance of it.
            ninjectKernel.Bind<IInstitucionPostulante_EquipoEvaluadorRepository>().To<EFInstitucionPostulante_EquiposEvaluadorRepository>();
            ninjectKernel.Bind<IPremioGuiaRepository>().To<EFPremioGuiaRepository>();
            ninjectKernel.Bind<IInstitucionPublicaRepository>().To<EFInstitucionPublicaRepository>();
            ninjectKernel.Bind<IRegistroOrganismoRepository>().To<EFRegistroOrganismoRepository>();
            ninjectKernel.Bind<IProvinciaRepository>().To<EFProvinciaRepository>();
            ninjectKernel.Bind<ISRSRepository>().To<EFSRSRepository>();
            ninjectKernel.Bind<IDPSRepository>().To<EFDPSRepository>();
            ninjectKernel.Bind<IDireccionRegionalRepository>().To<EFDireccionRegionalRepository>();
            ninjectKernel.Bind<IDistritoEducativoRepository>().To<EFDistritoEducativoRepository>();
            ninjectKernel.Bind<IFuncionariosRepository>().To<EFFuncionarioRepository>();
            ninjectKernel.Bind<IMunicipioRepository>().To<EFMunicipioRepository>();
            ninjectKernel.Bind<IJuradoInstitucionRepository>().To<EFJuradoInstitucionRepository>();
            ninjectKernel.Bind<IMessagesRepository>().To<EFMessageRepository>();
            ninjectKernel.Bind<IHistoriaPremioRepository>().To<EFHistoriaPremioRepository>();
            ninjectKernel.Bind<IGuiaPostulantePuntuacionPimpRepository>().To<EFGuiaPostulantePuntuacionPimpRepository>();
            ninjectKernel.Bind<ICategoriaReconocimientoRepository>().To<EFCategoriaReconocimientoRepository>();
            ninjectKernel.Bind<ISecretariaRepository>().To<EFSecretariaRepository>();
            ninjectKernel.Bind<IReporteActaDeliberacionRepository>().To<EFReporteActaDeliberacionRepository>();
            ninjectKernel.Bind<IJuradoComentarioGeneralRepository>().To<EFJuradoComentarioGeneralRepository>();
            ninjectKernel.Bind<IPostulanteRepository>().To<EFPostulanteRepository>();
            ninjectKernel.Bind<IGuiaPostulantePuntuacionPPCRepository>().To<EFGuiaPostulantePuntuacionPPCRepository>();
            // Interface and class names differ here too; the kernel follows only the generic
            // arguments.
            ninjectKernel.Bind<IGalardonRepository>().To<EFGalardonadoRepository>();
            ninjectKernel.Bind<IGuiaPostulantesBkRepository>().To<EFGuiaPostulantesBkRepository>();



        }

    }
}
