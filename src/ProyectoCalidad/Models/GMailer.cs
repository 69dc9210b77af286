/*
 * Sends one mail over SMTP, reading the account, host, port, SSL flag and password from
 * appSettings on every call. Send(int) repeats Send() when SMTP fails.
 */
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace ProyectoCalidad.Models
{
    public class GMailer
    {
        public string ToEmail { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }

        public void Send()
        {
            var cuenta = ConfigurationManager.AppSettings["mailAccount"];
            var mensaje = new MailMessage(cuenta, ToEmail, Subject, Body) { IsBodyHtml = IsHtml };
            using (var smtp = new SmtpClient(ConfigurationManager.AppSettings["mailHost"], int.Parse(ConfigurationManager.AppSettings["mailPort"])))
            {
                smtp.EnableSsl = bool.Parse(ConfigurationManager.AppSettings["mailSsl"]);
                var clave = ConfigurationManager.AppSettings["mailPassword"];
                // An empty or missing password sends the mail without credentials.
                if (!string.IsNullOrEmpty(clave))
                    smtp.Credentials = new NetworkCredential(cuenta, clave);
                smtp.Send(mensaje);
            }
        }

        public void Send(int intentos)
        {
            // Attempts run back to back with no delay. With intentos 3, the third SmtpException is
            // rethrown, and intentos of 1 or less allows one attempt. Other exceptions propagate
            // at once.
            for (int i = 1; ; i++)
            {
                try { Send(); return; }
                catch (SmtpException) { if (i >= intentos) throw; }
            }
        }
    }
}
