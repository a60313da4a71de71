/*
 * Code-behind for a Xamarin.Forms page with no logic beyond loading its XAML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterPage : ContentPage
    {        
        public UserRegisterPage()
        {
            // Builds the controls from the markup; named elements are null before this call.
            InitializeComponent();
        }
    }
}
