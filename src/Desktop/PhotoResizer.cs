using Evtetro.WMS.Native;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Scales photos on the device. This host has no image scaler, so the picture keeps its
    /// size and encoding.
    /// </summary>
    public class PhotoResizer : IPhotoResizer
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height, int quality)
        {
            return imageData;
        }
    }
}
