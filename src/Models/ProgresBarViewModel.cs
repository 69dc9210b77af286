/*
 * Pairs a criterion label string with a float percentage value.
 */
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class ProgresBarViewModel
    {
        public string Criterio { get; set; }
        public float porcentaje { get; set; }
    }
}
