/*
 * Declares two string holders: FactorViewModel with a Purpose, and Mensajes with tipo, mensaje and
 * texto.
 */
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
    public class Mensajes
    {
        public string tipo { get; set; }
        public string mensaje { get; set; }
        public string texto { get; set; }
    }
}
