/*
 * Declares an empty model class with no members, so it carries no data.
 */
using ProyectoCalidad.Domain.Entities;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class ConsideracionesFinales
    {
       
    }
}
