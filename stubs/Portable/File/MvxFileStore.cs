// Stand-in for MvvmCross's File plugin (Cirrious.MvvmCross.Plugins.File): paths relative to
// a root folder that the platform sets (Android: the app's files folder). As MvvmCross's own,
// a write creates no folder: the caller ensures it.
using System.IO;

namespace Cirrious.MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        string PathCombine(string items0, string items1);
        string NativePath(string path);
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        bool TryReadTextFile(string path, out string contents);
        void WriteFile(string path, string contents);
        void WriteFile(string path, byte[] contents);
    }

    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _root;

        public MvxFileStore(string root)
        {
            _root = root;
        }

        public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);

        public string NativePath(string path) => Path.Combine(_root, path);

        public bool Exists(string path) => System.IO.File.Exists(NativePath(path));

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(NativePath(folderPath));

        public bool TryReadTextFile(string path, out string contents)
        {
            contents = Exists(path) ? System.IO.File.ReadAllText(NativePath(path)) : null;
            return contents != null;
        }

        public void WriteFile(string path, string contents)
        {
            System.IO.File.WriteAllText(NativePath(path), contents);
        }

        public void WriteFile(string path, byte[] contents)
        {
            System.IO.File.WriteAllBytes(NativePath(path), contents);
        }
    }
}
