// Stand-in for the single-file ZipStorer helper; it hands the work to System.IO.Compression.ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.Compression
{
    /// <summary>
    /// The entries this type lists carry only a name and an uncompressed size, while ZipStorer's
    /// own ZipFileEntry also holds the compression method, compressed size, offsets, times and
    /// comment.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        public struct ZipFileEntry
        {
            public string FilenameInZip;
            public long FileSize;
        }

        private readonly ZipArchive _archive;

        private ZipStorer(Stream stream, FileAccess access, bool leaveOpen)
        {
            _archive = new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update, leaveOpen);
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var stream = new FileStream(filename, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite);
            return new ZipStorer(stream, access, false);
        }

        public static ZipStorer Open(Stream stream, FileAccess access)
        {
            return new ZipStorer(stream, access, true);
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            var entries = new List<ZipFileEntry>();
            foreach (var entry in _archive.Entries)
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName, FileSize = entry.Length });
            return entries;
        }

        public bool ExtractFile(ZipFileEntry zfe, Stream stream)
        {
            var entry = _archive.GetEntry(zfe.FilenameInZip);
            if (entry == null)
                return false;
            using (var source = entry.Open())
                source.CopyTo(stream);
            return true;
        }

        public void Close()
        {
            _archive.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
