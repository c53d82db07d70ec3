// Stand-in for the Xceed Zip component (Xceed.Zip.QuickZip and Xceed.Zip.Licenser): only the
// members the project calls, with the work handed to System.IO.Compression (zip archives).
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Xceed.Zip
{
    public static class Licenser
    {
        public static string LicenseKey = "";
    }

    public static class QuickZip
    {
        // extracts the entries whose names match one of the filters (e.g. "*.*") into the folder,
        // replacing files already there
        public static void Unzip(string ZipFileName, string DestinationFolder, string[] FileFilters)
        {
            using (ZipArchive Archive = ZipFile.OpenRead(ZipFileName))
            {
                foreach (ZipArchiveEntry Entry in Archive.Entries)
                {
                    if (string.IsNullOrEmpty(Entry.Name) || !Matches(Entry.Name, FileFilters)) continue;
                    string Target = Path.Combine(DestinationFolder, Entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(Target));
                    Entry.ExtractToFile(Target, true);
                }
            }
        }

        private static bool Matches(string Name, string[] FileFilters)
        {
            foreach (string Filter in FileFilters)
            {
                string Pattern = "^" + Regex.Escape(Filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                if (Filter == "*.*" || Regex.IsMatch(Name, Pattern, RegexOptions.IgnoreCase)) return true;
            }
            return false;
        }
    }
}
