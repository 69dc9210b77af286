using System.Web.Mvc;

namespace ProyectoCalidad.WebUI
{
    /// <summary>
    /// Lets in the jury of the award named by Siglas and those who manage it (secretaria, admin).
    /// </summary>
    public class AuthorizedJuradoAttribute : AuthorizeAttribute
    {
        public AuthorizedJuradoAttribute()
        {
            Roles = "JURADO,SECRETARIA-JURADO,ADMIN";
        }

        public string Siglas { get; set; }
    }
}
