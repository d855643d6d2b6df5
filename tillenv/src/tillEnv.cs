/*
 * Runs a console setup step that takes an encoded path argument, puts the installation and user
 * directories on PATH, rebuilds the app-data folders and copies three files into the user
 * directory. Main drives every step. The log method accumulates report text in the static logmsg
 * while echoing it, and savelog writes all of that text to install.log at the end. The static
 * instdir and logpath are set from the argument before anything else runs. Without an argument,
 * the program does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Timers;

#pragma warning disable IDE1006

namespace till.tillenv
{
    class tillEnv
    {
        static string instdir, logpath;
        static string logmsg = "";

        /// <summary>
        /// args[0] holds the install directory, then '#', then a path whose folder part becomes the
        /// user directory. If there is no '#', Remove(-1) throws.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var userdir = args[0];
                int idx = userdir.IndexOf("#");
                instdir = userdir.Remove(idx);
                idx++;
                userdir = userdir.Substring(idx);
                idx = userdir.LastIndexOf("\\");
                idx++;
                userdir = userdir.Remove(idx) + ".till";
                logpath = Path.Combine(userdir, "install.log");
                DateTime t = DateTime.Now;
                var th = t.ToString("ddd, dd MMM yyyy").ToUpper() + "\r\n" + t.ToLongTimeString();
                log("\r\n\r\n*************************************************************\r\n**                                                         **\r\n**                  T I L L   S Y S T E M                  **\r\n**                                                         **\r\n**                runtime environment setup                **\r\n**                                                         **\r\n*************************************************************\r\n\r\n" + th + "\r\n\r\n");

                // Add Till System installation directory to PATH Environment Variable
                // Also add Till System user directory to PATH Environment Variable

                // wait a 1 second
                bool introtimeron = true;
                // The loop below spins until the one-shot timer clears the flag, which holds setup
                // back for about a second.
                Timer introtimer = new Timer(1000) { AutoReset = false };
                introtimer.Elapsed += (s, e) =>
                {
                    introtimeron = false;
                };
                introtimer.Start();
                while (introtimeron) ;

                log("installation directory: " + instdir);
                string path = "";
                EnvironmentVariableTarget envtarget = EnvironmentVariableTarget.Machine;
                // isadmin selects whether the outcome messages are logged as they happen or
                // summarised in the finally block. istoadd records whether PATH was actually
                // written.
                bool isok = true, isadmin = true, istoadd = false;
                try
                {
                    path = Environment.GetEnvironmentVariable("path", envtarget);
                    // Opening the machine environment key for writing tests for write access
                    // without changing PATH; without admin rights this throws, and the code falls
                    // back to the user PATH.
                    Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", true)?.Dispose();
                }
                catch
                {
                    // isadmin stays false for the rest of the run and marks that only the per-user
                    // PATH is being changed.
                    isadmin = isok = false;
                }
                if (!isok)
                {
                    isok = true;
                    envtarget = EnvironmentVariableTarget.User;
                    try
                    {
                        path = Environment.GetEnvironmentVariable("path", envtarget);
                    }
                    catch
                    {
                        isok = false;
                    }
                }
                if (isok)
                {
                    try
                    {
                        if (path == null)
                        {
                            Environment.SetEnvironmentVariable("path", instdir, envtarget);
                            // This second call overwrites the first, so a newly created PATH ends
                            // up as "instdir;userdir" with no trailing separator.
                            Environment.SetEnvironmentVariable("path", instdir + ";" + userdir, envtarget);
                            istoadd = true;
                            log("PATH environment variable created, and Till System directories added successfully.");
                        }
                        else
                        {
                            // Each entry is compared whole, so a longer directory that starts with
                            // the same text does not count as present.
                            string[] entries = path.Split(';');
                            bool instinpath = entries.Contains(instdir), userinpath = entries.Contains(userdir);
                            if (instinpath && userinpath)
                            {
                                // With only user scope, messages are not logged here; the finally
                                // block logs them instead.
                                if (isadmin)
                                    log("Till System directories already exist in PATH environment variable.");
                            }
                            else
                            {
                                // A separator is added first so the new entries are not joined to
                                // the last existing one. For example, "A;B" becomes
                                // "A;B;instdir;userdir;".
                                if (!path.EndsWith(";"))
                                    path += ";";
                                if (!instinpath)
                                    path += instdir + ";";
                                if (!userinpath)
                                    path += userdir + ";";
                                Environment.SetEnvironmentVariable("path", path, envtarget);
                                istoadd = true;
                                if (isadmin)
                                    log("Till System directories added successfully to PATH environment variable.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        isok = false;
                        log("environment variable setting error: " + ex.Message);
                    }
                    finally
                    {
                        // This runs only if the write succeeded. The wording depends on whether
                        // PATH was changed or the entries were already present.
                        if (isok && !isadmin)
                            log("Till System directories " + (istoadd ? "were added to" : "already exist at") + " PATH environment\r\nvariable, only for the current user! It is recommended to add\r\nit manually to system environment variables.");
                    }
                }
                if (!isok)
                    log("Till System installation directory '" + instdir + "' or\r\nTill System user directory '" + userdir + "'\r\nwere not added to PATH environment variable! You must add\r\nit manually!");

                // Create Till stuff in %appdata%...
                isok = Util.DelDir(Util.appdatadir) && Util.CreateDir(Util.storagedir) && Util.CreateDir(Util.compdir) && Util.CreateDir(Util.anaappdir) && Util.CreateDir(Util.anacodedir) && Util.CreateDir(Util.ananetdir);
                log("Till System environment directories were " + (isok ? "" : "not ") + "created successfully!");

                // The user directory must exist before the copies below, because File.Copy does
                // not create folders.
                if (!string.IsNullOrEmpty(userdir) && !Directory.Exists(userdir))
                    Directory.CreateDirectory(userdir);

                // gmod.exe comes from the bin subfolder, and both libraries come from the install
                // root.
                copy(instdir + "\\bin", userdir, "gmod.exe");
                copy(instdir, userdir, "TillRuntime.dll");
                copy(instdir, userdir, "Newtonsoft.Json.dll");

                Console.WriteLine("\r\n\r\n    You can see setup environment report at '" + logpath + "'.");



                // The report reaches install.log only at this point, so an exception in an earlier
                // step leaves no log file.
                savelog();

                bool savelogtimeron = true;
                // Keeps the process alive about 1.5 seconds after the log is written, sleeping in
                // 100 ms steps instead of spinning.
                Timer savelogtimer = new Timer(1500) { AutoReset = false };
                savelogtimer.Elapsed += (s, e) =>
                {
                    savelogtimeron = false;
                };
                savelogtimer.Start();
                while (savelogtimeron)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Indents every line of the text by four spaces. Each entry is followed by a blank line in
        /// the saved report, and the text is also echoed to the console.
        /// </summary>
        static void log(string text)
        {
            var t = "    " + text.Replace("\r\n", "\r\n    ");
            logmsg += t + Environment.NewLine + Environment.NewLine;
            Console.WriteLine(t);
        }
        static void savelog() => Util.WriteFile(logpath, logmsg);
        /// <summary>
        /// A missing source file is skipped silently. An existing target is deleted first because
        /// File.Copy without the overwrite flag throws if the target exists. Other I/O errors
        /// propagate out of Main.
        /// </summary>
        static void copy(string sd, string td, string fn)
        {
            var sfp = System.IO.Path.Combine(sd, fn);
            var tfp = System.IO.Path.Combine(td, fn);
            if (File.Exists(sfp))
            {
                if (File.Exists(tfp))
                    File.Delete(tfp);
                File.Copy(sfp, tfp);
            }
        }
    }
}
