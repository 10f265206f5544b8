// Stand-in for the Windows Script Host object model (the COM library IWshRuntimeLibrary), which
// Linux lacks: only the members that Util.CreateShortcut calls. Save writes the shortcut as a
// plain text file holding its target and working directory.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath
        {
            get;
            set;
        }

        string WorkingDirectory
        {
            get;
            set;
        }

        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string TargetPath
        {
            get;
            set;
        }

        public string WorkingDirectory
        {
            get;
            set;
        }

        public void Save()
        {
            File.WriteAllText(fullName, "TargetPath=" + TargetPath + "\nWorkingDirectory=" + WorkingDirectory + "\n");
        }
    }
}
