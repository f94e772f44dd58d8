using System;
using System.IO;
using System.Linq;
using Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>What Program.Main sets before anything else runs.</summary>
    public static class TestEnv
    {
        /// <summary>
        /// Sets AppConfig once per process, before the first test touches it. Init only exists to
        /// trigger this constructor.
        /// </summary>
        static TestEnv()
        {
            AppConfig.Type = "mc";
            AppConfig.Name = "MailChatHelper";
            AppConfig.Versions = new Version(1, 0);
        }

        public static void Init() { }

        public static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "mch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>All that the logs folder holds, read while NLog keeps its files open.</summary>
        public static string ReadLogs()
        {
            return string.Concat(Directory.GetFiles(FileHandle.LogsDirectory, "*.log").Select(f =>
            {
                // FileShare.ReadWrite lets the file open while NLog holds it for writing. Without
                // it the open can throw a sharing error.
                using (var sr = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return sr.ReadToEnd();
            }));
        }
    }
}
