/*
 * Three Premio-centred holders: PremiosListModel combining PremioGuia, Premio and Guia; an edit
 * model referencing the guide only by GuiaID; and PremioModel with Guia and PremioGuia lists.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class PremiosListModel{
        public PremioGuia PremioGuia { get; set; }
        public Premio Premio { get; set; }
        public Guia Guia { get; set; }
    }

    public class PremioGuiaEditModel
    {
        public PremioGuia PremioGuia { get; set; }
        public Premio Premio { get; set; }
        public int GuiaID { get; set; }
    }
    public class PremioModel
    {
        public Premio Premio { get; set; }
        public List<Guia> Guias { get; set; }

        public List<PremioGuia> PremioGuiaList { get; set; }
    }
}
