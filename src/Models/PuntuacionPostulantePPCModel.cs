using ProyectoCalidad.Domain.Entities;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    /// <summary>
    /// Scores a criterion before and after; ActivarPost tells the view whether the after total
    /// applies.
    /// </summary>
    public class PuntuacionPostulantePPCModel
    {   
        public int TotalPre { get; set; }
        public int TotalPost { get; set; }

        public bool ActivarPost { get; set; }

        public virtual Criterio Criterio { get; set; }
    }
}
