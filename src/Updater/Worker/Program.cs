/*
 * Swaps in a new copy of an executable, unpacks an update archive over its folder and starts it
 * again. Main needs exactly three arguments and runs its steps in a fixed order with pauses
 * between them: delete, move, extract, then launch elevated through the runas verb.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SYMETRO.Updater.Worker
{
    internal class Program
    {
        private static string _updateTempPath;
        private static string _exeTempPath;
        private static string _fileName;
        private static void Main(string[] args)
        {
            // Any other argument count exits without touching any file.
            if (args.Length != 3) return;
            _updateTempPath = args[0];
            _exeTempPath = args[1];
            _fileName = args[2];
            var currentDir = Application.StartupPath;
            // The target resolves against this program's own folder, so this program must sit
            // beside the executable it replaces.
            var currentFilePath = Path.Combine(currentDir, _fileName);

            Thread.Sleep(2000);
            DeleteFile(currentFilePath);
            Thread.Sleep(3000);
            MoveFile(_exeTempPath, currentFilePath);

            UnzipPack(_updateTempPath, currentDir);

            Thread.Sleep(1000);
            var startInfo = new ProcessStartInfo
            {
                Verb = "runas",
                UseShellExecute = true,
                FileName = currentFilePath
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// Clears attributes so read-only files can be deleted; any failure is ignored, so a file
        /// that remains makes the following File.Move throw.
        /// </summary>
        private static void DeleteFile(string path)
        {
            try
            {
                if (!File.Exists(path)) return;
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        private static void MoveFile(string source, string destination)
        {
            DeleteFile(destination);
            File.Move(source, destination);
        }

        private static void UnzipPack(string unpackFile, string targetDirectory)
        {
            var zip = new Zip();
            zip.Unzip(unpackFile, targetDirectory, true);
        }
    }
}
