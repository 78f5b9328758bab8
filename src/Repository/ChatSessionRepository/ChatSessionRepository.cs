/*
 * Adds a lookup by SessionId to the generic ChatSession repository.
 */
using MongoDB.Driver;
using System.Threading.Tasks;
using WebsiteMVC.ExtensionModels;

namespace WebsiteMVC.Repository.ChatSessionRepository
{
    public class ChatSessionRepository : Repository<ChatSession>
    {
        public Task<ChatSession> GetChatSessionWithSessionId(string sessionId)
        {
            // Completes with null when nothing matches; if several documents match, it gives the
            // first one the server returns.
            return collection.Find(x => x.SessionId == sessionId).FirstOrDefaultAsync();
        }
    }
}
