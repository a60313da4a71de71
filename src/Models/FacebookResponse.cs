namespace DrameNex.Models
{
    /// <summary>
    /// Profile answered by Facebook's user-info address; the avatar URL sits under picture.data.url.
    /// </summary>
    public class FacebookResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public FacebookPicture Picture { get; set; }
    }

    public class FacebookPicture
    {
        public FacebookPictureData Data { get; set; }
    }

    public class FacebookPictureData
    {
        public string Url { get; set; }
    }
}
