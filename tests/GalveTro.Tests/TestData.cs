using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalveTro.Tests
{
    /// <summary>
    /// Gives each test an app data folder of its own: the app's files live under the local
    /// application data folder, which XDG_DATA_HOME names here.
    /// </summary>
    public abstract class TestData : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "galvetro-tests", Guid.NewGuid().ToString("N"));

        protected TestData()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }
    }
}
