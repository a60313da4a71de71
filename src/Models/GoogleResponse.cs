namespace DrameNex.Models
{
    /// <summary>
    /// Profile answered by Google's user-info address.
    /// </summary>
    public class GoogleResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
    }
}
