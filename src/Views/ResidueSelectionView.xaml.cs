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
            // Load failures are swallowed, so the view is still created, possibly without content.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
