// Stand-in for the console's storage (Microsoft.Xna.Framework.Storage), which MonoGame lacks. A
// container is a real folder under the user's local application-data folder, or under the folder
// that the environment variable XNA_STORAGE_ROOT names.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            }

            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(root, titleName)).FullName);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string path;
        bool disposed;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The container's folder. A disposed container has none.
        /// </summary>
        public string Path
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException("StorageContainer");
                }
                return path;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
