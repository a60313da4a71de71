namespace DrameNex.Models.DTOs
{
    /// <summary>
    /// Sent on register, login and OAuth sign-in. LoginType is true for Google and false for
    /// Facebook; AuthId is the provider's id.
    /// </summary>
    public class UserRegistrationDTO
    {
        public bool LoginType { get; set; }
        public string AuthId { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public byte[] UserAvatarImage { get; set; }
        public string UserAccountPassword { get; set; }
    }
}
