// Stand-in for the web chat service, not the service itself: it answers only the call that
// GlobalConfig.QQConvert makes, GET /api/get_friend_uin2, from the vfwebqq token and the contacts
// it is started with. It listens on 127.0.0.1 alone; callers use its Address as their HTTP proxy,
// so the service address fixed in GlobalConfig.cs reaches it unchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace QuavaVo.QQ.Stubs
{
    /// <summary>
    /// Stand-in for the chat service, answering get_friend_uin2 from a set of contacts.
    /// </summary>
    public class ChatService : IDisposable
    {
        private readonly WebApplication app;

        /// <summary>
        /// The stand-in's own address, to be used as the HTTP proxy
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Starts the stand-in on a free port of 127.0.0.1
        /// </summary>
        /// <param name="vfwebqq">the session's token that a request must carry</param>
        /// <param name="contacts">account number of each contact, by uin</param>
        public ChatService(string vfwebqq, IDictionary<string, string> contacts)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.MapGet("/api/get_friend_uin2", (HttpRequest request) =>
            {
                string tuin = request.Query["tuin"];
                string account;
                if (request.Query["vfwebqq"] != vfwebqq)
                    return "{\"retcode\":1,\"errmsg\":\"wrong vfwebqq\"}";
                if (tuin == null || !contacts.TryGetValue(tuin, out account))
                    return "{\"retcode\":1,\"errmsg\":\"unknown tuin\"}";
                return "{\"retcode\":0,\"result\":{\"uin\":" + tuin + ",\"account\":" + account + "}}";
            });
            app.Start();
            Address = app.Urls.First();
        }

        /// <summary>
        /// Stops the stand-in
        /// </summary>
        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
