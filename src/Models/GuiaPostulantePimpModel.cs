/*
 * Groups a list of GuiaPostulantes entities with one GuiaPostulantePuntuacionPimp record and a
 * list of ComentariosJuradoModel items.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class GuiaPostulantePimpModel
    {
        /// <summary>
        /// Fully qualified names resolve to the Domain.Entities types.
        /// </summary>
        public List<ProyectoCalidad.Domain.Entities.GuiaPostulantes> GuiaPostulantes { get; set; }
        public ProyectoCalidad.Domain.Entities.GuiaPostulantePuntuacionPimp GuiaPostulantePuntuacionPimp { get; set; }
        public List<ComentariosJuradoModel> ComentariosJuradoModel { get; set; }
    }
}
