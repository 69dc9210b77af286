/*
 * Plain data holder pairing a text description and a count with a user and a boolean flag.
 */
using System.Web;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EvaluadorViewModel{
        public string Descripcion { get; set; }
        public int Cantidad { get; set; }

        public ApplicationUser Usuario { get; set; }

        public bool resp { get; set; }
    }
}
