/*
 * Handles scoring of an applicant's subcriteria in a guide, and builds a score summary for one
 * applicant institution. The edit action checks that the scores are in range and that a comment is
 * given, then saves them and redirects to the pre-visit or post-visit guide screen. The summary
 * action first runs two stored procedures that fill the result fields. It then groups those rows
 * into per-criterion totals, per-subcriterion evaluator averages and the list of evaluators, and
 * passes them to the view through ViewBag.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System.Collections.Generic;
using Npgsql;
using System.Linq;
using System.Web.Mvc;
using System;
using Microsoft.AspNet.Identity;
using Microsoft.Ajax.Utilities;


namespace ProyectoCalidad.WebUI.Controllers
{
    public class GuiaPostulantePuntuacionController : Controller
    {
        /// <summary>
        /// Rows from sp_CalcularPuntuacion; they are null until PuntuacionesTotales runs, and
        /// Resumen reads them afterwards.
        /// </summary>
        public List<sp_CalculoPuntuacion> result ;
        /// <summary>
        /// Rows from sp_CalcularPuntuacionSubCriterios, set by PuntuacionesTotalesSubCriterios.
        /// </summary>
        public List<sp_CalcularPuntuacionSubCriterios> resultSubCriterios ;
        /// <summary>
        /// A context for raw stored-procedure queries, created for each controller instance,
        /// separate from the injected repositories.
        /// </summary>
        private ProyectoCalidad.Domain.Concrete.EFDbContext db = new ProyectoCalidad.Domain.Concrete.EFDbContext();
        private IGuiaPostulantePuntuacionRepository GuiaPuntuacionRepository;
        private IGuiaPostulantesRepository GuiaPostulantesRepository;
        private IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private ICriteriosRepository CriterioRepository;
        private ISubCriterioRepository SubCriterioRepository;

        /// <summary>
        /// The repositories arrive through constructor injection, so the container must register
        /// each of the five interfaces.
        /// </summary>
        public GuiaPostulantePuntuacionController (IGuiaPostulantePuntuacionRepository guiaPuntuacionRepository, ICriteriosRepository criterioRepository, IGuiaPostulantesRepository guiaPostulantesRepository, ISubCriterioRepository subCriterioRepository, IInstitucionPostulanteRepository institucionPostulanteRepository)
        {
            GuiaPuntuacionRepository = guiaPuntuacionRepository;
            CriterioRepository = criterioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            GuiaPostulantesRepository = guiaPostulantesRepository;
            SubCriterioRepository = subCriterioRepository;
    }


        // GET: GuiaPostulantePuntuacion
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult EditarGuiaPostulantePuntuacion(GuiaPostulantePuntuacion gpp, String criterioSelecionado, String vista = "PRE")
        {
            // Clears binding errors, so whether the record is saved depends on the checks in this
            // method.
            ModelState.Clear();

            if (String.IsNullOrEmpty(gpp.Comentario))
            { 
                // A missing comment is rejected only when some score is above zero. For example,
                // P=10 with no comment redirects with an error, while all-zero scores with no
                // comment go on.
                if (gpp.PuntuacionP > 0 || gpp.PuntuacionA > 0 || gpp.PuntuacionC > 0 || gpp.PuntuacionD > 0)
                {
                    var criterio = CriterioRepository.Criterios.FirstOrDefault(x => x.CriterioID.ToString() == criterioSelecionado);
                    return RedirectToAction("puntuarSubCriterio", "GuiaPostulantes", new { GuiaPostulantePuntuacionID = gpp.GuiaPostulantePuntuacionID, criterioID = criterio.CriterioID, vista, mensaje = "Campo Requerido", texto = "El campo <b><u>Comentarios Finales del Subcriterio </u></b> es requerido", tipo = "error" });
                }
            }

            // Checked in the order P, D, C, A. The first value outside 0–100 (for example, 120 or
            // -5) redirects with a warning before anything is saved.
            var values = new decimal[] { gpp.PuntuacionP, gpp.PuntuacionD, gpp.PuntuacionC, gpp.PuntuacionA };
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] < 0 || values[i] > 100) {
                    // Takes the criterion code of the first guide entry for this subcriterion and
                    // passes it as criterioID in the redirect.
                    var criterioCode = GuiaPostulantesRepository.GuiaPostulantes.Where(x => x.SubCriterioID == gpp.SubCriterioID).Select(x => x.CriterioCodigo).FirstOrDefault();
                    return RedirectToAction("puntuarSubCriterio", "GuiaPostulantes", new { GuiaPostulantePuntuacionID = gpp.GuiaPostulantePuntuacionID, criterioID = criterioCode, vista, mensaje = "Puntuación Incorrecta", texto = "El valor de puntuación debe ser entre '0' - '100'.", tipo = "warning"});

                }
            }

            if (ModelState.IsValid)
            {
                // On a pre-visit save, the post-visit scores and comment are overwritten with the
                // pre-visit values, so both sets match after the save.
                if (!String.IsNullOrEmpty(vista) && vista == "PRE")
                {
                    gpp.PuntuacionPPostVisita = gpp.PuntuacionP;
                    gpp.PuntuacionDPostVisita = gpp.PuntuacionD;
                    gpp.PuntuacionCPostVisita = gpp.PuntuacionC;
                    gpp.PuntuacionAPostVisita = gpp.PuntuacionA;
                    gpp.ComentarioPostVisita = gpp.Comentario;
                }
                // The record is stored together with the id of the signed-in user.
                GuiaPuntuacionRepository.GuardarGuiaPostulantePuntuacion(gpp, User.Identity.GetUserId());
            }
            ViewBag.evaluador = gpp.EvaluadorID;
            
            // A null, empty or "PRE" vista returns to the pre-visit Index. Any other value returns
            // to IndexPostVisita.
            if (!String.IsNullOrEmpty(vista) && vista != "PRE")
            {
                return RedirectToAction("IndexPostVisita", "GuiaPostulantes", new { institucionPostulanteID = gpp.InstitucionPostulanteID, criterioSelecionado = criterioSelecionado });
            }

            return RedirectToAction("Index", "GuiaPostulantes", new { institucionPostulanteID = gpp.InstitucionPostulanteID, criterioSelecionado = criterioSelecionado });
        }
        // GET: GuiaPostulantePuntuacion/Resumen/5
        public ActionResult Resumen (int id)
        {
            // The award id and the institution id come from this record and are used as the
            // stored-procedure parameters.
            var institucion = InstitucionPostulanteRepository.GetInstitucionPostulanteById(id);
            var premioId = institucion.PremioID;
            var institucionId = institucion.InstitucionPostulanteID;
            
            // Must run before the loop below, because the loop reads the result field that these
            // calls set.
            PuntuacionesTotales(premioId, institucionId);
            PuntuacionesTotalesSubCriterios(premioId, institucionId);
            var todo = new List<List<ResumenPuntuacionViewModel>>();
            var criteriosList = new List<ResumenPuntuacionViewModel>();
            var subcriteriosList = new List<ResumenPuntuacionViewModel>();
            var evaluadores = new List<string>();

            // Each pass rebuilds all three lists from the whole result set, so the lists hold the
            // same values whatever row the loop ends on. An empty result leaves them empty, and
            // the total is 0.
            foreach (var resultCriterio in result)
            {
                // Criterion rows with the same id, code and total collapse into one entry. Two
                // identical rows for criterion 1 with total 80 give one entry with Total=80.
                criteriosList = result.Where(x => x.Tipo == "Criterio").GroupBy(x => new { x.CriterioID, x.CriterioCodigo, x.PuntuacionTotal}).Select(x => new ResumenPuntuacionViewModel
                {
                    CriterioID = x.Key.CriterioID,
                    CriterioCodigo = x.Key.CriterioCodigo,
                    Total = Convert.ToInt32(x.Key.PuntuacionTotal)
                }).ToList();
                if (resultCriterio.EvaluadorID != null)
                {
                    // Gives one name per distinct evaluator id, skipping rows that have no
                    // evaluator.
                    evaluadores = result.Where(x => x.EvaluadorID != null).DistinctBy(x => x.EvaluadorID).Select(x => x.Evaluador).ToList();
                }
                // One entry for each criterion, subcriterion and evaluator, holding that
                // evaluator's average converted to int.
                subcriteriosList = result.Where(x => x.Tipo == "SubCriterio")
                                   .GroupBy(x => new { x.CriterioID, x.SubCriterioCodigo, x.PromedioEvaluador, x.SubCriterioID, x.Evaluador}).Select(x => new ResumenPuntuacionViewModel
                                   {
                                       CriterioID = x.Key.CriterioID,
                                       SubCriterioID = x.Key.SubCriterioID,
                                       SubCriterioCodigo = x.Key.SubCriterioCodigo,
                                       Evaluador = x.Key.Evaluador,
                                       PromedioEvaluador = Convert.ToInt32(x.Key.PromedioEvaluador)
                                   }).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ToList();                                  
            }
            ViewBag.evaluadores = evaluadores;
            ViewBag.institucion = institucion;
            ViewBag.criterios = criteriosList;
            // The overall score is the sum of the per-criterion totals built above.
            ViewBag.total = criteriosList.Sum(x => x.Total);
            ViewBag.Subcriterios = subcriteriosList;
            return View(todo);
        }

        /// <summary>
        /// The two values are passed as named Npgsql parameters to the procedure call, and the rows
        /// are materialised into result.
        /// </summary>
        private void PuntuacionesTotales(int premioId, int institucionId)
        {
             db.Database.SqlQuery<sp_CalculoPuntuacion>("sp_CalcularPuntuacion");
            var premioIdSParam = new NpgsqlParameter("@premioID", premioId);
            var institucionIdSParam = new NpgsqlParameter("@institucionid", institucionId);

            result = db.Database.SqlQuery<sp_CalculoPuntuacion>("EXEC sp_CalcularPuntuacion @premioID, @institucionid", premioIdSParam, institucionIdSParam).ToList();
        }

        /// <summary>
        /// Same pattern as PuntuacionesTotales, but it fills resultSubCriterios from the
        /// subcriterion procedure.
        /// </summary>
        private void PuntuacionesTotalesSubCriterios(int premioId, int institucionId)
        {
            db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("sp_CalcularPuntuacionSubCriterios");
            var premioIdSParam = new NpgsqlParameter("@premioID", premioId);
            var institucionIdSParam = new NpgsqlParameter("@institucionid", institucionId);

            resultSubCriterios = db.Database.SqlQuery<sp_CalcularPuntuacionSubCriterios>("EXEC sp_CalcularPuntuacionSubCriterios @premioID, @institucionid", premioIdSParam, institucionIdSParam).ToList();
        }
    }
}
