// Stand-in for Xamarin.FFImageLoading.Svg.Forms (no registry here serves it): a plain Xamarin.Forms Image,
// nothing drawn, so the XAML's SvgCachedImage resolves in assembly FFImageLoading.Svg.Forms.
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : Image
    {
    }
}
