// Stand-in for namespaces that src/ only imports (no member of them is called): one type each,
// named as a real type of that namespace, so the using directives resolve.
namespace Android.App.Usage
{
    public sealed class UsageStatsManager
    {
        UsageStatsManager()
        {
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager
    {
        AssetManager()
        {
        }
    }
}

namespace Android.Graphics
{
    public sealed class Bitmap
    {
        Bitmap()
        {
        }
    }
}

namespace Android.Graphics.Pdf
{
    public class PdfDocument
    {
        PdfDocument()
        {
        }
    }
}

namespace Android.Views.Animations
{
    public class LinearInterpolator
    {
        LinearInterpolator()
        {
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap
    {
        MimeTypeMap()
        {
        }
    }
}

namespace Java.Net
{
    public class URLEncoder
    {
        URLEncoder()
        {
        }
    }
}

namespace Java.Nio
{
    public sealed class ByteOrder
    {
        ByteOrder()
        {
        }
    }
}
