// Stand-in for the browser version feed that ChromeVersion reads: a loopback server answering the
// feed's JSON list of {os, versions: [{channel, current_version}]} from the versions it is given.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Stubs
{
    public class ChromeVersionFeed : LoopbackServer
    {
        private readonly byte[] Feed;

        /// <summary>
        /// The versions by operating system, then by channel.
        /// </summary>
        public ChromeVersionFeed(Dictionary<string, Dictionary<string, string>> versions)
        {
            var feed = versions.Select(os => new
            {
                os = os.Key,
                versions = os.Value.Select(v => new { channel = v.Key, current_version = v.Value })
            });
            Feed = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(feed));
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            response.ContentType = "application/json";
            Write(response, Feed);
        }
    }
}
