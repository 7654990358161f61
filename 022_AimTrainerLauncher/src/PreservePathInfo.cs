using System;
using System.IO;
using AimTrainer.Launcher.Utilities;

namespace AimTrainer.Launcher
{
    public class PreservePathInfo
    {
        public string SourcePath { get; }
        public string TempPath { get; }

        public PreservePathInfo(string sourcePath)
        {
            SourcePath = sourcePath;

            var id = Guid.NewGuid();

            // A fresh GUID per instance gives each preserved path its own temp name, so several
            // paths can be set aside at once.
            TempPath = Path.Combine(AppUtility.TempFolderPath, id.ToString());
        }

        public void Preserve()
        {
            Move(SourcePath, TempPath);
        }

        public void Recover()
        {
            Move(TempPath, SourcePath);
        }

        /// <summary>
        /// Failures are swallowed, so callers cannot tell whether anything moved. A missing source
        /// does nothing.
        /// </summary>
        private static void Move(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                try
                {
                    Directory.Move(source, destination);
                }
                catch (Exception)
                {
                }
            }

            if (File.Exists(source))
            {
                try
                {
                    File.Move(source, destination);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
