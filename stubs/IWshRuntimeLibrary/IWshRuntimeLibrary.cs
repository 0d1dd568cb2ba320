// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary): there is no COM here.
// It keeps only what ShortcutLnk calls, and writes a shortcut as plain text, one field a line,
// in place of a real .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// A shortcut bound to the path, holding the fields of the file already there if there is one.
        /// </summary>
        public object CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public WshShortcut(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                TargetPath = lines[0];
                WorkingDirectory = lines[1];
                WindowStyle = int.Parse(lines[2]);
                Description = lines[3];
                IconLocation = lines[4];
            }
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(path, new[] { TargetPath, WorkingDirectory, WindowStyle.ToString(), Description, IconLocation });
        }
    }
}
