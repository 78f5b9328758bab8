/*
 * Groups a connection id with a user's full name and id.
 */
namespace WebsiteMVC.ViewModels
{
    public class UserDetail
    {
        public string ConnectionId { get; set; }
        public string Fullname { get; set; }
        public string UserID { get; set; }
    }
}
