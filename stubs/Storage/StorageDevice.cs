// Stand-in for XNA 4's Microsoft.Xna.Framework.Storage.StorageDevice, which MonoGame does not have.
// The device is the user's data folder on disk; its asynchronous calls complete at once by invoking their callbacks.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        string rootPath;

        StorageDevice(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "Cubicity");
            return Complete(new StorageDevice(root), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageContainer(Path.Combine(rootPath, displayName)), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        /// <summary>
        /// Both Begin calls ignore their state argument, so the result's AsyncState is null in this
        /// stub, unlike XNA, where it returns that state.
        /// </summary>
        static IAsyncResult Complete<T>(T value, AsyncCallback callback)
        {
            Task<T> result = Task.FromResult(value);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
