/*
 * Code-behind for a page whose XAML is compiled at build time and loaded here.
 */
using DrameNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
