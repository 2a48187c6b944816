// Stand-in for the ZipStorer zip library that 009 WDUpdateService uses to unpack update packages
// (Open, ReadCentralDir, ExtractFile, ZipFileEntry.FilenameInZip), written over System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        public class ZipFileEntry
        {
            public string FilenameInZip;
            internal ZipArchiveEntry Entry;

            public override string ToString()
            {
                return FilenameInZip;
            }
        }

        private ZipArchive archive;

        private ZipStorer(ZipArchive archive)
        {
            this.archive = archive;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            FileStream stream = new FileStream(filename, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite);
            return new ZipStorer(new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update));
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry });
            }
            return entries;
        }

        /// <summary>
        /// Writes the entry to filename, creating its folder; a folder entry only creates the folder.
        /// </summary>
        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            if (entry.FilenameInZip.EndsWith("/") || entry.FilenameInZip.EndsWith("\\"))
            {
                Directory.CreateDirectory(filename);
                return true;
            }
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (Stream input = entry.Entry.Open())
            using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
            // The extracted file keeps the time at which it was written here, because nothing
            // copies the entry's modification time onto it. The ZipStorer library sets the file's
            // creation and last-write times from the entry.
            return true;
        }

        public void Dispose()
        {
            if (archive != null)
            {
                archive.Dispose();
                archive = null;
            }
        }
    }
}
