// Stand-in for Xamarin.FFImageLoading.Forms (no registry here serves it): a plain Xamarin.Forms Image,
// nothing drawn, so the XAML's ff:CachedImage resolves in assembly FFImageLoading.Forms.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
