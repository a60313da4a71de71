/*
 * Holds a user's name, email and avatar image bytes as settable properties.
 */
namespace DrameNex.Models
{
    public class User
    {
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public byte[] UserAvatarImage { get; set; }
    }
}
