/*
 * A Frame whose bindable Size drives its width, height and corner radius. Padding and shadow are
 * off, and the content is clipped to the rounded shape.
 */
using Xamarin.Forms;

namespace DrameNex.Views.Components
{
    /// <summary>
    /// Square frame clipped to a circle of diameter Size.
    /// </summary>
    public class EMCircularFrame : Frame
    {
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size), typeof(double), typeof(EMCircularFrame), 0d,
            propertyChanged: (b, o, n) => ((EMCircularFrame)b).ApplySize((double)n));

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public EMCircularFrame()
        {
            Padding = 0;
            HasShadow = false;
            IsClippedToBounds = true;
        }

        private void ApplySize(double size)
        {
            WidthRequest = size;
            HeightRequest = size;
            // Half the side makes the corners meet in a circle; for example, Size 80 gives radius
            // 40.
            CornerRadius = (float)(size / 2);
        }
    }
}
