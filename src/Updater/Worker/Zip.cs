/*
 * Extracts every entry of a zip archive into a target directory with DotNetZip, overwriting
 * existing files only when asked.
 */
using Ionic.Zip;

namespace SYMETRO.Updater.Worker
{
    class Zip
    {
        public void Unzip(string zipFile, string targetDirectory, bool overwrite)
        {
            using (var zfile = ZipFile.Read(zipFile))
            {
                foreach (var entry in zfile)
                {
                    // Otherwise the archive's default action for existing files applies.
                    if (overwrite)
                        entry.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                    else
                        entry.Extract(targetDirectory);
                }
            }
        }
    }
}
