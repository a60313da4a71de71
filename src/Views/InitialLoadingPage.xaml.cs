/*
 * Builds the loading screen from its XAML and starts two rotating arrow circles and three hovering
 * dots through AnimationUtil. The animations are skipped on Android when the energy saver is not
 * off.
 */
using System;
using DrameNex.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialLoadingPage : ContentPage
    {
        public InitialLoadingPage()
        {
            try
            {
                InitializeComponent();

                // Animations are skipped only when the device is Android and the energy saver
                // status is anything other than Off. Every other platform always animates,
                // whatever its battery state.
                if (Battery.EnergySaverStatus == EnergySaverStatus.Off || Device.RuntimePlatform != Device.Android)
                {
                    AnimationUtil.RotateElement(this.FindByName<VisualElement>("arrowCircle1"));
                    AnimationUtil.RotateElement(this.FindByName<VisualElement>("arrowCircle2"));

                    // Each dot gets its own pair of arguments, so the three dots move out of step
                    // with one another.
                    AnimationUtil.HoverElement(this.FindByName<VisualElement>("dot1"), 50, 1500);
                    AnimationUtil.HoverElement(this.FindByName<VisualElement>("dot2"), 30, 1800);
                    AnimationUtil.HoverElement(this.FindByName<VisualElement>("dot3"), 60, 2200);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
