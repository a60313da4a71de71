/*
 * Entry with a white background, black text and grey placeholder. IsEmail switches the keyboard
 * between the email and default layouts.
 */
using Xamarin.Forms;

namespace DrameNex.Views.Components
{
    public class EMRoundedEntry : Entry
    {
        public static readonly BindableProperty IsEmailProperty = BindableProperty.Create(
            nameof(IsEmail), typeof(bool), typeof(EMRoundedEntry), false,
            propertyChanged: (b, o, n) => ((EMRoundedEntry)b).Keyboard = (bool)n ? Keyboard.Email : Keyboard.Default);

        public bool IsEmail
        {
            get => (bool)GetValue(IsEmailProperty);
            set => SetValue(IsEmailProperty, value);
        }

        public EMRoundedEntry()
        {
            BackgroundColor = Color.White;
            TextColor = Color.Black;
            PlaceholderColor = Color.Gray;
            HeightRequest = 45;
        }
    }
}
