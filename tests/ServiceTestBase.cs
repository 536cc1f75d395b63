using System;
using System.IO;
using WeiXinScreen;
using Xunit;

// SQLiteDBHelper.DataPath is static: tests that point it at their own folder must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeiXinScreen.Tests
{
    /// <summary>
    /// Each test starts on a new, empty data folder and opens the global service first, as the client does.
    /// </summary>
    public abstract class ServiceTestBase : IDisposable
    {
        protected readonly string Folder;
        protected readonly SQliteGlobalService Global;

        protected ServiceTestBase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "WeiXinScreenTests-" + Guid.NewGuid().ToString("N"));
            SQLiteDBHelper.DataPath = Folder + "\\";
            Global = new SQliteGlobalService();
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
