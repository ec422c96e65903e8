// Stand-in for the Xam.Plugin.Media package (not served here): the camera of this machine takes a
// blank 1x1 JPEG, written under the app's data folder in Directory/Name as the caller asks.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> _streamGetter;
        bool _disposed;

        public MediaFile(string path, Func<Stream> streamGetter) => (Path, _streamGetter) = (path, streamGetter);

        public string Path { get; }

        public Stream GetStream()
        {
            if (_disposed) throw new ObjectDisposedException(null);
            return _streamGetter();
        }

        public void Dispose() => _disposed = true;
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        // A baseline JPEG of one grey pixel: quantisation table of ones, one-code Huffman tables,
        // DC difference 0 and end of block.
        static byte[] BlankJpeg()
        {
            byte[] Hex(string h) => Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(i * 2, 2), 16)).ToArray();
            var huffman = "0100000000000000000000000000000000";
            return Hex("FFD8FFDB004300").Concat(Enumerable.Repeat((byte)1, 64))
                .Concat(Hex("FFC0000B080001000101011100"
                    + "FFC4001400" + huffman + "FFC4001410" + huffman
                    + "FFDA0008010100003F00" + "3F" + "FFD9")).ToArray();
        }

        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var root = Environment.GetEnvironmentVariable("ZALRARIA_DATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria");
            var dir = Path.Combine(root, options?.Directory ?? string.Empty);
            Directory.CreateDirectory(dir);
            var name = string.IsNullOrEmpty(options?.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name;
            var path = Path.Combine(dir, name);
            // Like the plugin, an existing file is kept and the new photo gets name_1, name_2...
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(dir, $"{Path.GetFileNameWithoutExtension(name)}_{i}{Path.GetExtension(name)}");
            File.WriteAllBytes(path, BlankJpeg());
            return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
        }
    }
}
