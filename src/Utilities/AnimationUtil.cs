/*
 * Runs endless animations on a visual element: a steady spin and an up-and-down bob. Both methods
 * are async void and loop forever, so callers get control back at the first await.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace DrameNex.Utilities
{
	class AnimationUtil
	{
		public async static void RotateElement(VisualElement image)
		{
			while (true)
			{
				await image.RotateTo(-360, 3000, Easing.Linear);
				// Snaps back to 0 with no duration so the next turn to -360 has a full circle to
				// travel.
				await image.RotateTo(0, 0);
			}
		}


		public async static void HoverElement(VisualElement image, int amount, uint time)
		{
			while (true)
			{
				await image.TranslateTo(image.TranslationX, image.TranslationY + amount, time, Easing.CubicInOut);
				await image.TranslateTo(image.TranslationX, image.TranslationY - amount, time, Easing.CubicInOut);
			}
		}
	}
}
