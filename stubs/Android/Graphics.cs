// Stands in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): bitmaps as encoded image bytes.
using System.IO;
using System.Threading.Tasks;

namespace Android.Graphics
{
    // Holds an already encoded image; compressing writes those bytes out.
    public class Bitmap : Java.Lang.Object
    {
        readonly byte[] encoded;

        public Bitmap(byte[] encoded)
        {
            this.encoded = encoded;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp,
        }

        public async Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            await stream.WriteAsync(encoded, 0, encoded.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        // The app's packaged resources are not on this device, so nothing decodes.
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => null;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}
