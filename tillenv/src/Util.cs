/*
 * Builds the folder layout under the user's roaming application data and offers helpers that
 * create a folder, delete a folder tree or write a UTF-8 text file. Each helper returns false
 * instead of throwing. After the operation, each helper polls up to 30 times, 100 ms apart, until
 * the change is visible, so callers can chain the helpers with && and stop at the first failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace till.tillenv
{
    class Util
    {
        /// <summary>
        /// Returns true when the calling assembly's file name without its extension equals its
        /// assembly name, e.g. a file named till.exe whose assembly is named till.
        /// </summary>
        internal static bool VerifyAsm()
        {
            Assembly asm = Assembly.GetCallingAssembly();
            string loc = Path.GetFileNameWithoutExtension(asm.Location), name = asm.GetName().Name;
            return loc == name;
        }
        /// <summary>
        /// Every folder below sits under this root, so deleting it removes the storage, compile and
        /// analyse trees together.
        /// </summary>
        internal static string appdatadir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "till");
        internal static string compdir = Path.Combine(appdatadir, "compile");
        internal static string storagedir = Path.Combine(appdatadir, "storage");
        internal static string anadir = Path.Combine(appdatadir, "analyse");
        internal static string anaappdir = Path.Combine(anadir, "p");
        internal static string anacodedir = Path.Combine(anadir, "e");
        internal static string ananetdir = Path.Combine(anadir, "n");
        /// <summary>
        /// A folder that already exists returns true at once. An exception from CreateDirectory
        /// returns false without polling.
        /// </summary>
        internal static bool CreateDir(string path)
        {
            bool isok = true;
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch { isok = false; }
                finally
                {
                    if (isok)
                    {
                        // The pre-decrement allows checks at i = 29 down to 0, which is 30 checks
                        // and about 3 seconds. If the folder never appears, i ends at -1 and the
                        // result is false.
                        int i = 30;
                        while (--i >= 0 && (!Directory.Exists(path)))
                        {
                            Thread.Sleep(100);
                        }
                        isok = (i >= 0);
                    }
                }
            }
            return isok;
        }
        /// <summary>
        /// This mirrors CreateDir: a missing folder counts as success, and the whole tree is
        /// deleted recursively.
        /// </summary>
        internal static bool DelDir(string path)
        {
            bool isok = true;
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception) { isok = false; }
                finally
                {
                    if (isok)
                    {
                        int i = 30;
                        while (--i >= 0 && Directory.Exists(path))
                        {
                            Thread.Sleep(100);
                        }
                        isok = (i >= 0);
                    }
                }
            }
            return isok;
        }
        /// <summary>
        /// Creates a missing parent folder first. FileMode.Create replaces any existing file. Any
        /// exception, including one from a null or invalid path, yields false.
        /// </summary>
        public static bool WriteFile(string path, string content, bool raw = true)
        {
            bool isok = true;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                using (var stream = new StreamWriter(new FileStream(path, FileMode.Create), UTF8Encoding.UTF8))
                {
                    stream.Write(content);
                }
            }
            catch (Exception) { isok = false; }
            finally
            {
                if (isok)
                {
                    int i = 30;
                    while (--i >= 0 && (!File.Exists(path)))
                    {
                        Thread.Sleep(100);
                    }
                    isok = (i >= 0);
                }
            }
            return isok;
        }
    }
}
