/*
 * Code-behind for a reusable content view, embeddable inside pages, whose constructor only loads
 * the layout declared in XAML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    public partial class ResidueSelectionView : ContentView
    {
        #region Initialization/Disposing

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ResidueSelectionView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
