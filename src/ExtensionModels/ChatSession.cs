/*
 * MongoDB record tying a SessionId string to one embedded Message, stored through
 * ChatSessionRepository.
 */
using MongoDB.Bson;
using WebsiteMVC.Models;

namespace WebsiteMVC.ExtensionModels
{
    public class ChatSession
    {
        public ObjectId Id { get; set; }
        public string SessionId { get; set; }
        public Message lastMessage { get; set; }
    }
}
