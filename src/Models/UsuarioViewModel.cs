/*
 * Pairs a user Id with its Nombre, a minimal user shape for views.
 */
namespace ProyectoCalidad.WebUI.Models
{
    public class UsuarioViewModel
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
    }
}
