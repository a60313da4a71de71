/*
 * A button with a fixed rounded shape whose colours follow its Type. ApplyType runs once in the
 * constructor for the default Primary, then again whenever Type changes, reading its colours from
 * the app's resources.
 */
using Xamarin.Forms;

namespace DrameNex.Views.Components
{
    public enum EMRoundedButtonType
    {
        Primary,
        Secondary
    }

    /// <summary>
    /// Rounded button; Primary is filled with the accent colour, Secondary is outlined.
    /// </summary>
    public class EMRoundedButton : Button
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(
            nameof(Type), typeof(EMRoundedButtonType), typeof(EMRoundedButton), EMRoundedButtonType.Primary,
            propertyChanged: (b, o, n) => ((EMRoundedButton)b).ApplyType((EMRoundedButtonType)n));

        public EMRoundedButtonType Type
        {
            get => (EMRoundedButtonType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public EMRoundedButton()
        {
            CornerRadius = 23;
            // The corner radius of 23 is half the height of 46, which makes both ends fully round.
            HeightRequest = 46;
            BorderWidth = 1;
            // The change callback does not run for the default value, so the constructor colours
            // the button itself.
            ApplyType(Type);
        }

        private void ApplyType(EMRoundedButtonType type)
        {
            // Both keys must exist in Application.Current.Resources by the time a button is built,
            // or the dictionary lookup throws.
            var accent = (Color)Application.Current.Resources["color_accent"];
            var white = (Color)Application.Current.Resources["color_text-white"];
            BorderColor = type == EMRoundedButtonType.Primary ? accent : white;
            BackgroundColor = type == EMRoundedButtonType.Primary ? accent : Color.Transparent;
            TextColor = white;
        }
    }
}
