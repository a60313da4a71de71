/*
 * Code-behind for a master-detail page; its constructor only loads the XAML-defined layout.
 */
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
            InitializeComponent();
        }
    }
}
