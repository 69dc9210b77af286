/*
 * Two end-to-end checks against the running site. The SignalR case builds three evaluator sessions
 * on a fresh award; each client connects to ChatHub over long polling and records every callback
 * it receives as a line of text in one shared queue. The assertions then check presence, the
 * separation of rooms, disconnect notices and the stored message. The Pusher case checks that
 * Auth/AuthForChannel refuses a session without a chat login and any channel other than
 * private-<own chat user id>, and that it signs the session's own channel with an HMAC that the
 * test recomputes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class ChatTests
    {
        [Fact]
        public void DosEvaluadoresDeUnEquipoSeVenYConversan()
        {
            var premio = Sitio.Escalar("INSERT INTO dbo.\"Premios\" (\"Descripcion\", \"Version\", \"Estado\", \"TipoPremioID\") SELECT 'Chat', '2026', true, \"TipoPremioID\" FROM dbo.\"TipoPremios\" WHERE \"Siglas\" = 'PNC' RETURNING \"PremioID\"");
            var sala = (int)Sitio.Escalar("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Descripcion\", \"Estado\", \"PremioID\") VALUES ('E', 'Equipo chat', true, @p0) RETURNING \"EquipoID\"", premio);
            // Clients 0 and 1 share the first room, and client 2 gets a second room of the same
            // award.
            var salas = new[] { sala, sala, (int)Sitio.Escalar("INSERT INTO dbo.\"Equipos\" (\"Nombre\", \"Descripcion\", \"Estado\", \"PremioID\") VALUES ('F', 'Equipo chat B', true, @p0) RETURNING \"EquipoID\"", premio) };
            var nombres = new string[3];
            var ids = new string[3];
            var recibidos = new ConcurrentQueue<string>();
            var conexiones = new HubConnection[3];
            var hubs = new IHubProxy[3];
            for (int i = 0; i < 3; i++)
            {
                // Each client keeps its own cookie jar, which is later handed to its HubConnection
                // so that hub calls run as the same signed-in evaluator.
                var cookies = new System.Net.CookieContainer();
                var c = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { CookieContainer = cookies }) { BaseAddress = new Uri(Sitio.Url) };
                // Sesion's return value is the new user's id, used as UsuarioID below and passed
                // to Connect.
                var id = ids[i] = c.Sesion("EVALUADOR-EXTERNO");
                // Links the user to the award and to its room, with EquipoEvaluadorID 0, before
                // its room page is requested.
                Sitio.Escalar("INSERT INTO dbo.\"EvaluadorPremios\" (\"UsuarioID\", \"PremioID\", \"EquipoID\", \"EquipoEvaluadorID\", \"IsActive\", \"IsManager\", \"IsNew\") VALUES (@p0, @p1, @p2, 0, true, false, false)", id, premio, salas[i]);
                Assert.Contains("Equipo chat", c.Get("Chat/Index/" + salas[i]));
                if (i == 0)
                {
                    // Client 0 is not linked to the second room, so that room's page must not show
                    // it as the current room.
                    Assert.DoesNotContain("Sala: Equipo chat B", c.Get("Chat/Index/" + salas[2]));
                    c.Get("Chat/SignOut/" + sala);
                    // Sign-out is requested twice, and only the second response is checked for the
                    // leave message.
                    Assert.Contains("Ha salido de la sala", c.Get("Chat/SignOut/" + sala));
                }
                nombres[i] = (string)Sitio.Escalar("SELECT \"Nombre\" || ' ' || \"Apellido\" FROM dbo.\"AspNetUsers\" WHERE \"Id\" = @p0", id);
                conexiones[i] = new HubConnection(Sitio.Url) { CookieContainer = cookies };
                var hub = hubs[i] = conexiones[i].CreateHubProxy("ChatHub");
                // A for loop shares one i across all iterations, so the handlers capture a copy;
                // without it every handler would report 3.
                var yo = i;
                // Each callback becomes a line such as "1 lee hola equipo", meaning client 1 read
                // that text, and the assertions search for these lines.
                hub.On<string, string, string, string, string, string, int>("onNewUserConnectedToGroup", (cid, usuario, img, hora, room, t, equipo) => recibidos.Enqueue(yo + " ve a " + usuario));
                hub.On<string, string, string, string>("getMessages", (usuario, texto, hora, img) => recibidos.Enqueue(yo + " lee " + texto));
                hub.On<string, string>("onUserDisconnected", (cid, usuario) => recibidos.Enqueue(yo + " ve salir a " + usuario));
                // Long polling is forced, and each client waits for Start and for Connect to
                // finish before the next client begins.
                conexiones[i].Start(new LongPollingTransport()).Wait();
                hub.Invoke("Connect", "Evaluador " + i, salas[i].ToString(), id).Wait();
            }
            // Client 0 asks to join room B, yet the assertions below still require that it never
            // reads room B's message.
            hubs[0].Invoke("JoinGroup", salas[2].ToString()).Wait();
            hubs[2].Invoke("SendMessageToGroup", "Evaluador 2", "hola B", "10:01", salas[2], "x").Wait();
            hubs[0].Invoke("SendMessageToGroup", "Evaluador 1", "hola equipo", "10:00", sala, ids[1]).Wait();
            // Polls every 200 ms, at most 50 times (about 10 s), until the three expected
            // deliveries arrive; on timeout the loop just ends and the assertions fail.
            for (int n = 0; n < 50 && !(recibidos.Contains("0 lee hola equipo") && recibidos.Contains("1 lee hola equipo") && recibidos.Contains("2 lee hola B")); n++) System.Threading.Thread.Sleep(200);
            conexiones[0].Stop();
            // Stopping client 0 must make client 1 see it leave under its full name from
            // AspNetUsers.
            for (int n = 0; n < 50 && !recibidos.Contains("1 ve salir a " + nombres[0]); n++) System.Threading.Thread.Sleep(200);
            foreach (var c in conexiones) c.Stop();
            Assert.Contains("1 ve salir a " + nombres[0], recibidos);
            Assert.Contains("0 ve a " + nombres[1], recibidos);
            Assert.Contains("1 lee hola equipo", recibidos);
            Assert.Contains("2 lee hola B", recibidos);
            // && binds tighter than ||, so this flags client 2 reading the team message, or any
            // client other than 2 reading hola B.
            Assert.Empty(recibidos.Where(r => r == "2 lee hola equipo" || r.EndsWith("lee hola B") && !r.StartsWith("2")));
            // RoomID is compared as text; the team message, delivered to two clients, must be
            // stored once and credited to client 0.
            Assert.Equal(1L, Sitio.Escalar("SELECT count(*) FROM dbo.\"Messages\" WHERE \"RoomID\" = @p0 AND \"Text\" = 'hola equipo'", sala.ToString()));
            Assert.Equal(ids[0], Sitio.Escalar("SELECT \"UserID\" FROM dbo.\"Messages\" WHERE \"RoomID\" = @p0 AND \"Text\" = 'hola equipo'", sala.ToString()));
        }
    }
}

namespace ProyectoCalidad.Tests
{
    public class PusherTests
    {
        /// <summary>
        /// Recomputes the expected auth value: the key, a colon, and the lower-case hex HMAC-SHA256
        /// of the text, which BitConverter yields once its dashes are removed. The site is expected
        /// to use these literal key and secret values.
        /// </summary>
        static string Firma(string texto)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes("PUSHER_APP_SECRET")))
                return "PUSHER_APP_KEY:" + BitConverter.ToString(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(texto))).Replace("-", "").ToLower();
        }

        [Fact]
        public void AuthForChannelFirmaElCanalPropioYRechazaLosDemas()
        {
            var c = Sitio.Cliente();
            c.Sesion("ADMIN");
            Func<string, string> autorizar = canal => c.Post("Auth/AuthForChannel", "channel_name", canal, "socket_id", "12.34").Content.ReadAsStringAsync().Result;
            // Before Auth/Login the session has no chat user, so any channel is refused.
            Assert.Contains("User is not logged in", autorizar("private-1"));
            var nombre = "chat" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(System.Net.HttpStatusCode.OK, c.Post("Auth/Login", "username", nombre).StatusCode);
            // Login must have stored a chat user under the name, and its id fixes the one channel
            // this session may join.
            var id = Sitio.Escalar("SELECT \"UsuarioChatID\" FROM dbo.\"UsuarioChats\" WHERE \"UserName\" = @p0", nombre).ToString();
            Assert.Contains("User cannot join channel", autorizar("private-otro"));
            // Appending 0, as in private-70 for id 7, checks that a channel that merely starts
            // with the session's own channel name is refused.
            Assert.Contains("User cannot join channel", autorizar("private-" + id + "0"));
            // The accepted answer carries the signature of socket id, colon and channel, here
            // 12.34:private-7 for id 7.
            Assert.Contains(Firma("12.34:private-" + id), autorizar("private-" + id));
            var otro = Sitio.Cliente();
            otro.Sesion("ADMIN");
            otro.Post("Auth/Login", "username", nombre);
            // A second ADMIN session that logs in under the same chat name is still refused the
            // first session's channel.
            Assert.Contains("User cannot join channel", otro.Post("Auth/AuthForChannel", "channel_name", "private-" + id, "socket_id", "12.34").Content.ReadAsStringAsync().Result);
        }
    }
}
