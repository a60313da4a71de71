using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            // Load failures are swallowed, possibly leaving no web view for the HTML.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
    }
}
