// Stands in for XNA 4.0 Microsoft.Xna.Framework.Storage (Xbox storage devices and containers):
// one device, the folder AVATARFIGHTER_SAVE_DIR (default: AvatarFighter under the user's local data folder); a container is a subfolder.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        string root;

        StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected { get { return Directory.Exists(root); } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("AVATARFIGHTER_SAVE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "AvatarFighter");
            try
            {
                Directory.CreateDirectory(root);
            }
            catch (Exception e)
            {
                Console.WriteLine("Storage: " + e.Message);
            }
            return DoneResult.Complete(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((DoneResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return DoneResult.Complete(Path.Combine(root, displayName), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return new StorageContainer(Directory.CreateDirectory((string)((DoneResult)result).Result).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool IsDisposed { get; private set; }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
