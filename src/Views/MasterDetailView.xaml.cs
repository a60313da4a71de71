using DrameNex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    public partial class MasterDetailView : MasterDetailPage
    {
        public MasterDetailView()
        {
            // Any load failure is swallowed; the page may then lack content.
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
