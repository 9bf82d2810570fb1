using System;
using System.IO;
using System.Reflection;
using IxvaZo.DAL;
using IxvaZo.DL;

namespace IxvaZo.Tests
{
    /// <summary>
    /// A fresh Personal folder with a new database in it, and empty DataManager caches.
    /// </summary>
    public sealed class TempDatabase : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ixvazo-" + Guid.NewGuid().ToString("N"));

        public TempDatabase()
        {
            Directory.CreateDirectory(Folder);
            // On Linux the Personal folder is XDG_DOCUMENTS_DIR when that folder exists.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Folder);
            if (Path.GetDirectoryName(IxvaZoDatabase.DatabaseFilePath) != Folder)
                throw new InvalidOperationException("The Personal folder does not follow XDG_DOCUMENTS_DIR.");
            IxvaZoDatabase.Init();
            ResetCaches();
        }

        public static void ResetCaches()
        {
            DataManager.FishAreas = null;
            typeof(DataManager.PoiGroupFilter)
                .GetField("poigroups", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, null);
        }

        public void Dispose()
        {
            ResetCaches();
            IxvaZoDatabase.me?.Close();
            IxvaZoDatabase.me = null;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
