// Stand-in for the PusherServer package: channel authentication signed locally; no Pusher service is contacted.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace PusherServer
{
    public class PusherOptions
    {
        public string Cluster { get; set; }
    }

    public class PresenceChannelData
    {
        public string user_id { get; set; }
        public object user_info { get; set; }
    }

    public interface IAuthenticationData
    {
        string auth { get; }
        string channel_data { get; }
    }

    class AuthenticationData : IAuthenticationData
    {
        public string auth { get; set; }
        public string channel_data { get; set; }
    }

    public class Pusher
    {
        readonly string appKey, appSecret;

        /// <summary>
        /// appId and options are dropped; the real client keeps them for its HTTP calls to the
        /// service, though its Authenticate also signs locally.
        /// </summary>
        public Pusher(string appId, string appKey, string appSecret, PusherOptions options)
        {
            this.appKey = appKey;
            this.appSecret = appSecret;
        }

        public IAuthenticationData Authenticate(string channelName, string socketId)
        {
            return new AuthenticationData { auth = Firmar(socketId + ":" + channelName) };
        }

        public IAuthenticationData Authenticate(string channelName, string socketId, PresenceChannelData presenceData)
        {
            var datos = JsonConvert.SerializeObject(presenceData);
            return new AuthenticationData { auth = Firmar(socketId + ":" + channelName + ":" + datos), channel_data = datos };
        }

        string Firmar(string texto)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
            {
                var firma = new StringBuilder();
                foreach (var b in hmac.ComputeHash(Encoding.UTF8.GetBytes(texto)))
                    firma.Append(b.ToString("x2"));
                return appKey + ":" + firma;
            }
        }
    }
}
