/*
 * Code-behind for a compiled XAML page whose constructor only loads its markup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserRecoverPasswordPage : ContentPage {

		public UserRecoverPasswordPage() {
			// Builds the controls declared in the XAML; without it the page stays empty.
			InitializeComponent();
		}
	}
}
