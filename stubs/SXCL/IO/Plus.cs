// Stand-in for the maker's library SXCL, written from its callers: file and folder helpers (either separator accepted).
using System;
using System.IO;
using System.Text;

namespace SXCL.IO
{
    public static class Plus
    {
        private static readonly char Separator = Path.DirectorySeparatorChar;

        private static string Local(string path)
        {
            return (path ?? string.Empty).Replace('\\', Separator).Replace('/', Separator);
        }

        /// <summary>Joins a base folder and a relative path written with '/' or '\', in this OS's separators.</summary>
        public static string GetPhysicalPath(string basePath, string relative)
        {
            string head = Local(basePath);
            string tail = Local(relative).TrimStart(Separator);
            if (tail.Length == 0) return head;
            if (head.Length == 0) return tail;
            return head.TrimEnd(Separator) + Separator + tail;
        }

        /// <summary>Deletes the file if it is there; never throws.</summary>
        public static void FileDelete(string path)
        {
            try
            {
                path = Local(path);
                if (File.Exists(path)) File.Delete(path);
            }
            catch { }
        }

        /// <summary>Copies a file, creating the target folder: 0 ok, 1 source missing, 2 target exists, 3 failed.</summary>
        public static int FileCopyTo(string source, string target, bool overwrite)
        {
            try
            {
                source = Local(source);
                target = Local(target);
                if (!File.Exists(source)) return 1;
                string folder = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                if (File.Exists(target))
                {
                    if (!overwrite) return 2;
                    File.Delete(target);
                }
                File.Copy(source, target);
                return 0;
            }
            catch { return 3; }
        }

        /// <summary>Deletes the (empty) folder; never throws.</summary>
        public static void DirectoryDelete(string path)
        {
            try
            {
                path = Local(path);
                if (Directory.Exists(path)) Directory.Delete(path, false);
            }
            catch { }
        }

        /// <summary>
        /// Grades the access to a folder: 0 read and write, 1 read only, 2 write only,
        /// 3 neither (not accessible), 4 missing.
        /// </summary>
        public static int DirectoryPopem(string path)
        {
            path = Local(path);
            if (path.Trim().Length == 0 || !Directory.Exists(path)) return 4;
            bool read = false, write = false;
            try
            {
                Directory.GetFileSystemEntries(path);
                read = true;
            }
            catch { }
            try
            {
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllBytes(probe, new byte[0]);
                File.Delete(probe);
                write = true;
            }
            catch { }
            if (read && write) return 0;
            if (read) return 1;
            if (write) return 2;
            return 3;
        }

        /// <summary>A new unique file name: a GUID followed by the given extension (with its dot).</summary>
        public static string GetGuidFileName(string extension)
        {
            return Guid.NewGuid().ToString("N") + (extension ?? string.Empty);
        }

        /// <summary>The extension with its leading dot, or "".</summary>
        public static string GetFileExtension(string fileName)
        {
            string name = Local(fileName);
            name = name.Substring(name.LastIndexOf(Separator) + 1);
            int dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot);
        }

        /// <summary>The text of the file (UTF-8, or as its byte-order mark says); "" when missing.</summary>
        public static string GetFileContent(string path)
        {
            path = Local(path);
            if (!File.Exists(path)) return string.Empty;
            return File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>Writes the bytes, replacing the file and creating its folder.</summary>
        public static void SetFileContent(string path, byte[] data)
        {
            path = Local(path);
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, data ?? new byte[0]);
        }
    }
}
