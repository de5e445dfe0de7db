/*
 * Writes the embedded FastReport3 resource bytes to a new file and returns that file's full path.
 * The folder is the given one when it exists, and otherwise the current user's local application
 * data folder. The name is the given one, and otherwise a random eight-character .tmp name that is
 * not yet present in that folder.
 */
namespace FRInterop {
    using System;
    using System.IO;
    using FRInterop.Properties;

    internal static class FRCOMDLLTag {
        private static Random random = new Random(Environment.TickCount);

        public static string GenFile() {
            return GenFile(null, null);
        }

        public static string GenFile(string path, string fileName) {
            string genPath = (null != path && path.Trim() != string.Empty && Directory.Exists(path)) ?
                path : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string genFileName = (null != fileName && fileName != string.Empty) ?
                fileName : GenRandomFileName(genPath);
            genFileName = Path.Combine(genPath, genFileName);

            using (FileStream stream = new FileStream(
                genFileName, FileMode.CreateNew, FileAccess.Write, FileShare.Delete, 1024, FileOptions.WriteThrough)) {
                stream.Write(Resources.FastReport3, 0, Resources.FastReport3.Length);
            }

            return genFileName;
        }

        private static string GenRandomFileName(string path) {
            string fileName;

            //确保不会出现文件名相同的情况
            do {
                fileName = RandomShortName(8) + ".tmp";
            } while (File.Exists(Path.Combine(path, fileName)));
            return fileName;
        }

        private static string RandomShortName(int length) {
            string result = string.Empty;
            while (length-- > 0) {
                // About half the characters are digits, and the rest are letters split evenly
                // between upper and lower case.
                result += (char)(random.Next(0, 2) == 0 ? random.Next(0, 9).ToString()[0]
                    : random.Next(0, 2) == 0 ? random.Next(65, 90) : random.Next(97, 122));
            }

            return result;
        }
    }
}
