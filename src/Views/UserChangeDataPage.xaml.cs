/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserChangeDataPage : ContentPage
    {
        public UserChangeDataPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
