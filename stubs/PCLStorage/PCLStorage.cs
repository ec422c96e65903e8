// Stand-in for the PCLStorage package (not served here): LocalStorage is the app's data folder on
// this machine's disk.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read, ReadAndWrite }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    public class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                // Each read gives a folder on this machine, taken from ZALRARIA_DATA or else a
                // Zalraria folder under local application data, and creates it. The library gives
                // the app's own storage folder on a device.
                var dir = Environment.GetEnvironmentVariable("ZALRARIA_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria");
                Directory.CreateDirectory(dir);
                return new DiskFolder(dir);
            }
        }
    }

    public class DiskFolder : IFolder
    {
        public DiskFolder(string path) => Path = path;

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists)
                    throw new IOException("File already exists: " + path);
                if (option == CreationCollisionOption.OpenIfExists)
                    return Task.FromResult<IFile>(new DiskFile(path));
                var stem = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(desiredName));
                for (var i = 2; option == CreationCollisionOption.GenerateUniqueName && File.Exists(path); i++)
                    path = $"{stem} ({i}){System.IO.Path.GetExtension(desiredName)}";
            }
            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File does not exist: " + path, path);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }
    }

    public class DiskFile : IFile
    {
        public DiskFile(string path) => Path = path;

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("File does not exist: " + Path, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
