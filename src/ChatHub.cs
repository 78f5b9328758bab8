/*
 * A SignalR hub for chat. Connect asks a CheckAuth endpoint on the same host whether the caller's
 * cookies are authenticated, and only then adds the connection to the static ConnectedUsers list.
 * SendMessage finds the sender by connection id and the recipient by user id in that list, stores
 * the message and makes it the session's last message, then pushes it to the recipient and echoes
 * it to the sender. OnDisconnected removes the connection's entry. Every hub instance shares
 * ConnectedUsers, which is swapped atomically through ImmutableInterlocked.
 */
using System;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using WebsiteMVC.Models;
using WebsiteMVC.ViewModels;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WebsiteMVC.Repository.MessageRepository;
using WebsiteMVC.Repository;
using WebsiteMVC.ExtensionModels;
using MongoDB.Bson;
using WebsiteMVC.Repository.ChatSessionRepository;

namespace WebsiteMVC.Hubs
{
    [HubName("chat")]
    public class ChatHub : Hub
    {
        /// <summary>
        /// Hub instances are created per call, so these repositories do not outlive a call; only
        /// the static ConnectedUsers does.
        /// </summary>
        private readonly MessageRepository dbMessage = new MessageRepository();
        private readonly ChatSessionRepository dbChatSession = new ChatSessionRepository();

        public async Task Connect(string userid, string fullname)
        {
            // Send the caller an acknowledgement to confirm they have connected.
            var content = await checkAuth();
            var isAuth = "";
            // content is dynamic, so a missing isAuth field or a null response both end up as
            // "Fail".
            if (content?.isAuth == true)
            {
                isAuth = "Success";
            }
            else
            {
                isAuth = "Fail";
            }
            var id = Context.ConnectionId;

            // Add the user to the UserList if they are not there already.
            if (ConnectedUsers.Count(x => x.ConnectionId == id) == 0 && isAuth == "Success")
            {
                // Update reruns the lambda if another thread changed the list first, so concurrent
                // connects do not lose entries.
                ImmutableInterlocked.Update(ref ConnectedUsers, x => x.Add(new UserDetail { ConnectionId = id, Fullname = fullname, UserID = userid }));
            }

            // After a failed check, user is null unless this connection was registered earlier, so
            // the caller gets "Fail" with null details.
            var user = ConnectedUsers.Where(u => u.ConnectionId == id).FirstOrDefault();
            await Clients.Caller.onConnected(isAuth, user?.ConnectionId, user?.Fullname, user?.UserID);
        }
        public async Task<dynamic> checkAuth()
        {
            System.Net.CookieContainer cookies = new System.Net.CookieContainer();
            // Uses the incoming request's port so the loopback call reaches this same site.
            string url = "http://localhost:" + Context.Request.Url.Port + "/Api/CheckAuth";
            Uri uri = new Uri(url);
            // Fetch cookies from current request for Authentication
            foreach (var cookie in Context.RequestCookies)
            {
                // Only name and value are copied, and each cookie is scoped to the loopback uri so
                // the handler sends it.
                var c = new Cookie(cookie.Value.Name, cookie.Value.Value);
                cookies.Add(uri, c);
            }
            HttpClientHandler handler = new HttpClientHandler
            {
                CookieContainer = cookies  // fetch cookies from request
            };


            using (var httpClient = new HttpClient(handler))
            {

                using (var response = await httpClient.GetAsync(url))
                {
                    var apiResponse = await response.Content.ReadAsStringAsync();

                    return Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(apiResponse);
                }


            }
        }

        public void Message(string name, string message)
        {
            // Broadcasts to every connection without storing anything.
            Clients.All.message(name, message);
        }

        public async Task SendMessage(string message, string userId, string sessionId)
        {
            var user = ConnectedUsers.Where(u => u.ConnectionId == Context.ConnectionId).FirstOrDefault();
            // If the user has several connections, LastOrDefault picks the one added most
            // recently.
            var userInfo = ConnectedUsers.Where(u => u.UserID == userId).LastOrDefault();

            var newMessage = new Models.Message();
            newMessage.Content = message;
            newMessage.Ip = "203.0.113.21";
            newMessage.Status = "True";
            // The sender must already be registered by Connect. The message is attributed to the
            // sender's own UserID, not to the userId argument.
            newMessage.UserId = user.UserID;
            newMessage.SessionId = sessionId;
            // update last message of the session
            await dbMessage.Add(newMessage);
            // The stored message becomes the session's lastMessage, so it must be added first.
            ChatSession chatsession = await dbChatSession.GetChatSessionWithSessionId(sessionId);
            chatsession.lastMessage = newMessage;
            await dbChatSession.Update(chatsession);
            try
            {
                // If the recipient has no connection, userInfo is null and the exception is
                // caught, so the sender still gets its echo.
                await Clients.Clients(new List<string>() { userInfo.ConnectionId }).ReceiveMessage(message.Trim(), user.UserID, sessionId);
            }
            catch { }

            // The echo and the delivered text are trimmed, but the stored content is not.
            await Clients.Clients(new List<string>() { user.ConnectionId }).OwnMessage(message.Trim(), sessionId);
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // The entry found here is removed by reference.
            var user = ConnectedUsers.FirstOrDefault(x => x.ConnectionId == Context.ConnectionId);
            if (user != null)
                ImmutableInterlocked.Update(ref ConnectedUsers, x => x.Remove(user));

            return base.OnDisconnected(stopCalled);
        }

        public static ImmutableList<UserDetail> ConnectedUsers = ImmutableList<UserDetail>.Empty;
    }
}
