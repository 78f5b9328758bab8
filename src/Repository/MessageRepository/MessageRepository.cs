/*
 * Message storage with only the inherited Add and Update, in collection Message.
 */
using WebsiteMVC.Models;

namespace WebsiteMVC.Repository.MessageRepository
{
    public class MessageRepository : Repository<Message>
    {
    }
}
