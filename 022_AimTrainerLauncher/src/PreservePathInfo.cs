/*
 * Moves a file or directory to a unique spot under the app's temp folder and can move it back. The
 * temp path is fixed at construction, so Preserve and a later Recover use the same location.
 */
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

            // A fresh GUID per instance keeps separately preserved items from colliding.
            var id = Guid.NewGuid();

            TempPath = Path.Combine(AppUtility.TempFolderPath, id.ToString());
        }

        public void Preserve()
        {
            Directory.CreateDirectory(AppUtility.TempFolderPath);
            Move(SourcePath, TempPath);
        }

        public void Recover()
        {
            Move(TempPath, SourcePath);
        }

        /// <summary>
        /// Failures are passed on to the caller, so it can tell whether anything moved. A missing source
        /// does nothing.
        /// </summary>
        private static void Move(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                Directory.Move(source, destination);
            }

            // After a directory has moved, nothing remains at the source, so only one branch acts.
            if (File.Exists(source))
            {
                File.Move(source, destination);
            }
        }
    }
}
