// Stand-in for XNA 4's Microsoft.Xna.Framework.Storage.StorageContainer, which MonoGame does not have.
// A container is a real folder on disk under the user's data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        string path;

        internal StorageContainer(string path)
        {
            this.path = path;
            Directory.CreateDirectory(path);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(path, file), fileMode);
        }

        public void Dispose()
        {
        }
    }
}
