/*
 * Flat record of a name, full name, image string and two integer IDs, PremioID and UserID.
 */
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class InsPostPerfil_Evaluadores
    {
        public string Nombre { get; set; }
        public string FullName { get; set; }
        public string Imagen { get; set; }
        public int PremioID { get; set; }
        public int UserID { get; set; }
    }
}
