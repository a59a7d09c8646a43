using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Resources
{
    /// <summary>Images compiled into the GfxUI assembly (Resources/Images/&lt;key&gt;.png).</summary>
    public static class GfxImages
    {
        /// <summary>The image of the key, or null for an unknown key.</summary>
        public static ImageSource GetImageSource(string key)
        {
            using (Stream stream = typeof(GfxImages).Assembly.GetManifestResourceStream("GfxUI.Resources.Images." + key + ".png"))
            {
                if (stream == null)
                {
                    return null;
                }
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
