/*
 * Chat message document for MongoDB holding its text, sender IP, a status string, user id and
 * session id.
 */
using MongoDB.Bson;

namespace WebsiteMVC.Models
{
    public class Message
    {
        public ObjectId Id { get; set; }
        public string Content { get; set; }
        public string Ip { get; set; }
        public string Status { get; set; }
        public string UserId { get; set; }
        public string SessionId { get; set; }
    }
}
