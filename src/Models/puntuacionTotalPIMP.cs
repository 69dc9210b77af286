/*
 * Associates a Jurado with an integer Total and its own integer Id.
 */
using ProyectoCalidad.Domain.Entities;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class puntuacionTotalPIMP
    {
        public Jurado Jurado { get; set; }
        public int Total { get; set; }
        public int Id { get; set; }
    }
}
