/*
 * Tests LoggerHelper's concurrent appends and ShortcutLnk against the real desktop folder.
 * Shortcuts are read back through WshShell.CreateShortcut. Each test uses a unique shortcut name
 * and a temp folder holding an empty setup.exe. Dispose removes both, and also removes the desktop
 * folder if this test created it and it is empty.
 */
using EvriVio.Setup.Utils;
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace EvriVio.Setup.Tests
{
    public class LoggerHelperTests
    {
        [Fact]
        public void WriteError_AppendsEachEntryWithItsFieldsToTheDaysLog_FromSeveralThreads()
        {
            // A fresh guid keeps these entries apart from earlier runs in the same day's file.
            string message = "message " + Guid.NewGuid();
            Exception failure = null;
            Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                try
                {
                    // Thread t writes indices t, t+4, t+8 and so on, so the four threads together
                    // write 0 to 199 exactly once each; thread 1, for instance, writes 1, 5, …,
                    // 197.
                    for (int i = t; i < 200; i += 4)
                        LoggerHelper.WriteError(message + " #" + i, "标签", "模块", ErrorLevel.Warn, "request body", "response body");
                }
                catch (Exception ex)
                {
                    // A worker's exception is kept here because an unhandled exception on a plain
                    // thread would end the process instead of failing the test.
                    failure = ex;
                }
            })).ToArray();
            foreach (Thread thread in threads)
                thread.Start();
            foreach (Thread thread in threads)
                thread.Join();
            Assert.Null(failure);

            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            for (int i = 0; i < 200; i++)
            {
                // Each entry must appear whole, so interleaved writes from the threads would break
                // the match.
                Assert.Contains("[Warn] 标签 模块\r\n" + message + " #" + i + "\r\nrequest: request body\r\nresponse: response body", log);
            }
        }
    }

    public class ShortcutLnkTests : IDisposable
    {
        private readonly string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        private readonly bool desktopExisted;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string name = "EvriVio-" + Guid.NewGuid().ToString("N");
        private readonly string target;

        public ShortcutLnkTests()
        {
            desktopExisted = Directory.Exists(desktop);
            Directory.CreateDirectory(folder);
            target = Path.Combine(folder, "setup.exe");
            File.WriteAllText(target, "");
        }

        private string OnDesktop => Path.Combine(desktop, name + ".lnk");

        private static IWshShortcut Read(string path) => (IWshShortcut)new WshShell().CreateShortcut(path);

        public void Dispose()
        {
            File.Delete(OnDesktop);
            Directory.Delete(folder, true);
            if (!desktopExisted && Directory.Exists(desktop) && Directory.GetFileSystemEntries(desktop).Length == 0)
                Directory.Delete(desktop);
        }

        [Fact]
        public void CreateShortcutOnDesktop_WritesTargetItsFolderAndItsIcon_AndKeepsAShortcutToTheSameTarget()
        {
            ShortcutLnk.CreateShortcutOnDesktop(name, target, "描述");

            IWshShortcut shortcut = Read(OnDesktop);
            Assert.Equal(target, shortcut.TargetPath);
            Assert.Equal(folder, shortcut.WorkingDirectory);
            Assert.Equal(target, shortcut.IconLocation);
            Assert.Equal("描述", shortcut.Description);

            // A second call with a different description leaves the first shortcut in place, so an
            // existing desktop shortcut is kept, not overwritten.
            ShortcutLnk.CreateShortcutOnDesktop(name, target, "另一个描述");
            Assert.Equal("描述", Read(OnDesktop).Description);
        }

        [Fact]
        public void CreateShortcutOnDesktop_CopiesAPreparedShortcut_AndWritesNothingForAMissingTarget()
        {
            ShortcutLnk.CreateShortcutOnDesktop(name, Path.Combine(folder, "missing.exe"));
            Assert.False(File.Exists(OnDesktop));

            // A shortcut saved under the same name in the target's folder is copied rather than
            // built anew, as the copied TargetPath shows.
            IWshShortcut prepared = Read(Path.Combine(folder, name + ".lnk"));
            prepared.TargetPath = "prepared";
            prepared.Save();
            ShortcutLnk.CreateShortcutOnDesktop(name, target);
            Assert.Equal("prepared", Read(OnDesktop).TargetPath);
        }

        [Fact]
        public void DeleteShortcutOnDesktop_TakesTheNameWithOrWithoutLnk()
        {
            ShortcutLnk.CreateShortcutOnDesktop(name, target);
            ShortcutLnk.DeleteShortcutOnDesktop(name);
            Assert.False(File.Exists(OnDesktop));

            ShortcutLnk.CreateShortcutOnDesktop(name, target);
            ShortcutLnk.DeleteShortcutOnDesktop(name + ".lnk");
            Assert.False(File.Exists(OnDesktop));
        }
    }
}
