/*
 * Appends timestamped trace lines to a per-module log file whose folder, name and verbosity come
 * from the local-machine registry. global_log_to_file asks get_log_environment for a path and a
 * level, and writes only when the message level does not exceed that level. get_log_environment
 * turns the configured name into a dated file name, or falls back to a folder under the common
 * application data directory. get_logfiletime keeps today's file for the module in use while it
 * stays under 20,000,000 bytes. Every exception is swallowed, so logging never interrupts the
 * caller.
 */
using System;
using System.IO;

public class VGlogging
{
    /// <summary>
    /// Each call reopens, appends to and closes the file, so no handle is held between calls. pos
    /// is a caller-chosen marker written into the line. loglevel starts at 0, so a message of level
    /// 0 passes the filter even when no level is configured.
    /// </summary>
    public static void global_log_to_file(string callingmodule, string message, int pos, long messageloglevel)
    {
        try
        {
            string logfile = String.Empty;
            long loglevel = 0;

            get_log_environment(callingmodule, ref logfile, ref loglevel, messageloglevel);
            if (messageloglevel <= loglevel)
            {
                DateTime thiscall = DateTime.Now;

                StreamWriter file1 = File.AppendText(logfile);
                file1.WriteLine("{0}.{1} L({4}) {2} from pos {3}.", thiscall, thiscall.Millisecond, message, pos, messageloglevel);
                file1.Flush();
                file1.Close();
            }
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Fills logfile and loglevel for callingmodule from the key
    /// ...\{callingmodule}\CurrentVersion\Tracing: the "logfile" value, and a value named after the
    /// module itself that holds the level. A missing key, or a level that is not a number, leaves
    /// loglevel at 0.
    /// </summary>
    private static void get_log_environment(string callingmodule, ref string logfile, ref long loglevel, long messageloglevel)
    {
        logfile = String.Empty;
        string map = String.Empty;
        int lastslashpos = 0;
        string modulepart = String.Empty;
        DateTime filetim = DateTime.Now;

        try
        {
            Microsoft.Win32.RegistryKey localmachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey vg = localmachine.OpenSubKey(String.Format("Software\\Velvodex\\VisualGroups\\{0}\\CurrentVersion\\Tracing", callingmodule), Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

            try
            {
                Object okey = vg.GetValue("logfile", string.Empty);
                logfile = okey.ToString();
            }
            catch (Exception)
            {
                // No value in the registry found
            }
            try
            {
                Object okey1 = vg.GetValue(callingmodule, string.Empty);
                loglevel = Convert.ToInt32(okey1.ToString());
            }
            catch (Exception)
            {
                // No value in the registry found
            }
            vg.Close();
            localmachine.Close();

            // Returns before any folder work when the message would be filtered out anyway; the
            // caller then writes nothing.
            if (messageloglevel > loglevel)
            {
                return;
            }

            // Only names ending in .log are used, and one without a backslash is kept unchanged.
            // Anything else falls through to the default folder below.
            if (logfile.Length > 4 && logfile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
            {
                if (logfile.IndexOf("\\") >= 0)
                {
                    map = String.Empty;
                    try
                    {
                        lastslashpos = logfile.LastIndexOf("\\");
                        // Takes the bare file name without ".log": for C:\Trace\setup.log,
                        // lastslashpos is 8 and the length is 18, so Substring(9, 5) gives
                        // "setup".
                        modulepart = logfile.Substring(lastslashpos + 1, logfile.Length - 5 - lastslashpos);
                        map = logfile.Substring(0, logfile.LastIndexOf("\\"));
                        System.IO.Directory.CreateDirectory(map);
                    }
                    catch (Exception ex)
                    {
                        logfile = String.Format("Error creating map {0}, {1}", logfile.Substring(0, logfile.LastIndexOf("\\")), ex);
                    }
                    get_logfiletime(map, modulepart, ref filetim);
                    // Rebuilds the path as folder\name-YYMMDD-HHMMSS.log, e.g.
                    // C:\Trace\setup-YYMMDD-093015.log. The time part comes from today's existing
                    // file or from now.
                    logfile = logfile.Substring(0, lastslashpos) + String.Format("\\{6}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", filetim.Year % 100, filetim.Month, filetim.Day, filetim.Hour, filetim.Minute, filetim.Second, modulepart);
                }
            }
            else
            {
                logfile = String.Empty;
            }
        }
        catch (Exception)
        {
            // If logfile registry setting is not present programmer must be able to go on without exception
        }
        try
        {
            // With no usable configured name, the file goes to Velvodex\Traces under the common
            // application data folder as visualgroups_{module}-YYMMDD-HHMMSS.log.
            if (logfile == String.Empty)
            {
                map = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velvodex\\Traces";
                try
                {
                    System.IO.Directory.CreateDirectory(map);
                }
                catch (Exception e1)
                {
                    logfile = String.Format("Error creating map {0}, {1}", map, e1);
                }
                get_logfiletime(map, callingmodule, ref filetim);
                logfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + String.Format("\\{6}\\Traces\\visualgroups_{7}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", 
                    filetim.Year % 100, filetim.Month, filetim.Day, filetim.Hour, filetim.Minute, filetim.Second, "Velvodex", callingmodule);
            }
        }
        catch (Exception)
        {
            //Starting default logging di not go well....No logging
        }
        return;
    }


    /// <summary>
    /// Starts from now. For each .log file in map whose path contains "{modulename}-YYMMDD-" for
    /// today and whose size is under 20,000,000 bytes, it takes the time from the name, and a later
    /// match overwrites an earlier one. With no match, or when map cannot be listed, the current
    /// time is used and a new file results.
    /// </summary>
    private static void get_logfiletime(String map, string modulename, ref DateTime filetim)
    {
        DateTime now = DateTime.Now;
        filetim = now;
        string startfile;
        int hour;
        int minute;
        int second;

        startfile = modulename +String.Format("-{0:00}{1:00}{2:00}-", now.Year % 100, now.Month, now.Day);
        try
        {
            foreach (String oFile in System.IO.Directory.EnumerateFiles(map))
            {
                if (oFile.IndexOf(startfile, StringComparison.InvariantCultureIgnoreCase) >= 0 && oFile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(oFile);
                        if (info.Length < 20000000)
                        {
                            // For a name ending "-093015.log", Length-10 points at "09", Length-8
                            // at "30" and Length-6 at "15". A name whose digits do not parse is
                            // skipped by the catch.
                            hour = Convert.ToInt32(oFile.Substring(oFile.Length - 10, 2));
                            minute = Convert.ToInt32(oFile.Substring(oFile.Length - 8, 2));
                            second = Convert.ToInt32(oFile.Substring(oFile.Length - 6, 2));
                            filetim = new DateTime(now.Year, now.Month, now.Day, hour, minute, second);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        catch (Exception)
        {
            filetim = DateTime.Now;
        }
    }
}
