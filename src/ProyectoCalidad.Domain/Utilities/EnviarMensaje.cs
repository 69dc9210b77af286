/*
 * Stores a message text and a color, and optionally a title, in a string-keyed dictionary under
 * the keys message, color and titulo.
 */
using System.Collections.Generic;

namespace ProyectoCalidad.Domain.Utilities
{
    public static class EnviarMensaje
    {
        public static void Enviar(IDictionary<string, object> tempData, string color, int codigoMensaje)
        {
            // Code 1 gives the saved-changes text, code 11 the could-not-save text, and any other
            // code the generic error text.
            Enviar(tempData, color, codigoMensaje == 1 ? "Los cambios se guardaron correctamente"
                : codigoMensaje == 11 ? "No se pudieron guardar los cambios, revise los datos"
                : "Ha ocurrido un error, no se pudo completar la operación");
        }

        public static void Enviar(IDictionary<string, object> tempData, string color, string texto)
        {
            tempData["message"] = texto;
            tempData["color"] = color;
        }

        public static void Enviar(IDictionary<string, object> tempData, string titulo, string color, string texto)
        {
            Enviar(tempData, color, texto);
            tempData["titulo"] = titulo;
        }
    }
}
