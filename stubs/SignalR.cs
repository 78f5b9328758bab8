// Stand-in for the SignalR 2 server: what ChatHub uses, and an example host that calls it over HTTP and signs in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubNameAttribute : Attribute
    {
        /// <summary>
        /// SignalR keeps this name in HubName and clients address the hub by it, but this stub
        /// discards it.
        /// </summary>
        public HubNameAttribute(string hubName)
        {
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public class Hub
    {
        public HubCallerContext Context { get; set; }
        public dynamic Clients { get; set; }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.CompletedTask;
        }
    }

    public class HubCallerContext
    {
        public string ConnectionId { get; set; }
        public HttpListenerRequest Request { get; set; }
        public IDictionary<string, Cookie> RequestCookies { get; set; }
    }

    public class HubClients : DynamicObject
    {
        public IEnumerable<string> ConnectionIds { get; set; }
        public HubClients Caller { get; set; }
        public HubClients All => this;

        public HubClients Clients(IList<string> connectionIds)
        {
            return new HubClients { ConnectionIds = connectionIds };
        }

        /// <summary>
        /// Here a client call only prints one console line per connection id and returns a
        /// completed task, whereas SignalR sends the call to those connected clients.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            foreach (var id in ConnectionIds)
            {
                Console.WriteLine($"{id} <- {binder.Name}({string.Join(", ", args)})");
            }
            result = Task.CompletedTask;
            return true;
        }
    }

    public static class ExampleHost
    {
        private static readonly ConcurrentDictionary<string, bool> connected = new ConcurrentDictionary<string, bool>();

        public static void Main()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:5000/");
            listener.Start();
            while (true)
            {
                var http = listener.GetContext();
                Task.Run(() => Call(http.Request)).ContinueWith(call => http.Response.Close(Encoding.UTF8.GetBytes(call.IsFaulted ? call.Exception.GetBaseException().Message : call.Result), false));
            }
        }

        private static async Task<string> Call(HttpListenerRequest request)
        {
            if (request.Url.AbsolutePath == "/Api/CheckAuth")
            {
                return "{\"isAuth\": " + (request.Cookies[".ASPXAUTH"] != null ? "true" : "false") + "}";
            }
            var parts = request.Url.AbsolutePath.Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
            var hub = new WebsiteMVC.Hubs.ChatHub();
            hub.Context = new HubCallerContext { ConnectionId = parts[0], Request = request, RequestCookies = request.Cookies.ToDictionary(c => c.Name) };
            hub.Clients = new HubClients { ConnectionIds = connected.Select(c => c.Key), Caller = new HubClients { ConnectionIds = parts.Take(1) } };
            if (parts[1] == "disconnect")
            {
                connected.TryRemove(parts[0], out _);
                await hub.OnDisconnected(true);
                return "";
            }
            connected[parts[0]] = true;
            var method = hub.GetType().GetMethod(parts[1]);
            await (method.Invoke(hub, parts.Skip(2).ToArray<object>()) as Task ?? Task.CompletedTask);
            return "";
        }
    }
}
