// Stand-in for PresentationCore's System.Windows.Media.ImageSource and Imaging.BitmapSource, which the home screen's logo and document icons hold.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }
}
