using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterPage : ContentPage
    {        
        /// <summary>
        /// Code-behind only loads the XAML; title, fields and buttons switch on the bound
        /// IsRegister.
        /// </summary>
        public UserRegisterPage()
        {
            // Any failure in InitializeComponent is swallowed, so the page can open partly built.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
