/*
 * Compresses image bytes into a new byte array and reports a scale factor for given bytes.
 */
namespace Zalraria.Services.ImageCompressor
{
    public interface IImageCompressor
    {
        byte[] CompressImage(byte[] source);
        byte[] CompressImage(byte[] source, bool es);
        int GetScaleFactor(byte[] source);
    }
}
