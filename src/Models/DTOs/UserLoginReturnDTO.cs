/*
 * Login reply: a token together with the signed-in user's data.
 */
namespace DrameNex.Models.DTOs
{
    public class UserLoginReturnDTO
    {
        public string Token { get; set; }
        public User User { get; set; }
    }
}
