using Xamarin.Forms;

namespace DrameNex.Views.Components
{
    /// <summary>
    /// Thin line between the rows of a button list.
    /// </summary>
    public class EMButtonListDivisor : ContentView
    {
        public EMButtonListDivisor()
        {
            Content = new BoxView { HeightRequest = 1, Color = Color.FromRgba(255, 255, 255, 40) };
        }
    }
}
