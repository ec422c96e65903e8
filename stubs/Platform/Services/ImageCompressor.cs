// Stands in for the Android head's ImageCompressor (src/Droid/Services/ImageCompressor): there is no
// image codec on this machine, so the image is handed back as it was given, at scale 1.
namespace Zalraria.Platform.Services
{
    public class ImageCompressor : Zalraria.Services.ImageCompressor.IImageCompressor
    {
        public byte[] CompressImage(byte[] source) => source;
        public byte[] CompressImage(byte[] source, bool es) => source;
        public int GetScaleFactor(byte[] source) => 1;
    }
}
