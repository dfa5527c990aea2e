/*
 * Command-line tool that checks, creates and removes an IIS web application "/VisualGroups"
 * through Microsoft.Web.Administration, and reports the outcome as its process exit code. Main
 * picks one of the words check, delete, create or removecurrent from the arguments, runs the
 * matching method and exits. ResolveAssembly supplies a bundled copy of the IIS administration
 * library when the runtime cannot find one. Each IIS method opens its own ServerManager, looks for
 * sites with an http binding on port 80, edits applications, pools or sites, and commits.
 * Exceptions are logged through VGlogging under the module name "installer" rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace websiteadministration
{
    internal class Program
    {
        /// <summary>
        /// Exit codes: 0 means success or no conflict. -3 means check found another site on port
        /// 80, and its name is stored in HKCU. -4, -5 and -6 are failures of delete, create and
        /// removecurrent. ResolveAssembly adds -1 and -2.
        /// </summary>
        private static void Main(string[] args)
        {
            log_to_file(String.Format("websiteadministration: Starting main program websiteadministration"));
            // ReSharper disable once StringLiteralTypo
            VGlogging.global_log_to_file("installer", String.Format("websiteadministration: Starting main program websiteadministration: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 100000, 1);

            string name = string.Empty;
            // The handler has to be attached before any method that uses
            // Microsoft.Web.Administration types is compiled and run, because the library is
            // looked up then. The lambda captures args so that the handler can tell the mode.
            AppDomain.CurrentDomain.AssemblyResolve +=
           (s, e) => ResolveAssembly(s, e, args);
            int mode = 1;
            log_to_file(String.Format("websiteadministration: after coupling event to assemblyresolve"));
            if (args.Length > 0)
            {
                // Words are compared ignoring case, and unknown words are ignored. The default is
                // check (mode 1). When several words are given the last one wins, e.g. "create
                // check" runs mode 1.
                foreach (string oArgs in args)
                {
                    log_to_file(oArgs);
                    if (String.Compare(oArgs, "check", true) == 0)
                        mode = 1;
                    if (String.Compare(oArgs, "delete", true) == 0)
                        mode = 2;
                    if (String.Compare(oArgs, "create", true) == 0)
                        mode = 3;
                    if (String.Compare(oArgs, "removecurrent", true) == 0)
                        mode = 4;
                }
            }
            log_to_file(String.Format("websiteadministration: After args analysis: going to do mode {0}", mode));

            if (mode == 1)
            {
                if (false == already_iis_site_80(ref name))
                {
                    Environment.Exit(0);
                }
                else
                {
                    // The conflicting site's name goes to website_on_httpport under
                    // HKCU\Software\Velvodex\VisualGroups before the exit with -3.
                    write_websitename_to_registry(name);
                    Environment.Exit(-3);
                }
            }

            if (mode == 2)
            {
                if (true == delete_website())
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(-4);
                }
            }
            if (mode == 3)
            {
                if (true == create_websites(1000))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(-5);
                }
            }
            if (mode == 4)
            {
                if (true == remove_current_installation())
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(-6);
                }
            }
            // Every mode branch above ends in Environment.Exit, and parsing only yields modes 1 to
            // 4, so this line is not reached.
            log_to_file(String.Format("websiteadministration: never reachable"));
        }


        /// <summary>
        /// Runs when the runtime fails to find an assembly. It repeats Main's argument parsing
        /// because it only has the captured args. For Microsoft.Web.Administration it exits with -1
        /// in check mode, including when no arguments were given. In every other mode it loads
        /// websiteadministration.Microsoft.Web.Administration.dll from the application folder. Any
        /// other missing assembly ends the process with -2, so the return null after it is not
        /// reached.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args, string[] argsmain)
        {
            log_to_file(String.Format("websiteadministration: Resolve assembly called"));
            int mode = 1;
            if (argsmain.Length > 0)
            {
                foreach (string oArgs in argsmain)
                {
                    log_to_file(oArgs);
                    if (String.Compare(oArgs, "check", true) == 0)
                        mode = 1;
                    if (String.Compare(oArgs, "delete", true) == 0)
                        mode = 2;
                    if (String.Compare(oArgs, "create", true) == 0)
                        mode = 3;
                    if (String.Compare(oArgs, "removecurrent", true) == 0)
                        mode = 4;
                }
            }
            log_to_file(String.Format("websiteadministration: Resolved assembly for mode {0}", mode));

            // args.Name is a full display name with version and key token; only the simple name is
            // compared.
            var name = new AssemblyName(args.Name).Name;
            log_to_file(String.Format("Missing assembly {0}",  name));

            if (String.Compare(name, "Microsoft.Web.Administration", true) == 0)
            {
                log_to_file(String.Format("websiteadministration: After Microsoft.Web.Administration in resolve assembly"));
                if (mode == 1)
                    Environment.Exit(-1);
                return Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "websiteadministration.Microsoft.Web.Administration.dll"));
            }
            Environment.Exit(-2);
            return null;
        }



        /// <summary>
        /// Finds the first site, not named VelvodexWareWeb, that has an http binding on port 80. It
        /// removes that site's /VisualGroups application and stops the site. It deletes the site
        /// itself only for the two exact, case-sensitive names below, then commits. Returns true
        /// also when no such site exists, and false only on an exception.
        /// </summary>
        private static bool delete_website()
        {
            bool result = true;
            string instpath;

            instpath = getinstallationpath();

            int orgcount;
            orgcount = 100;
            try
            {
                log_to_file(String.Format("websiteadministration: Start deleting website from position {0} ", orgcount));

                bool checkexist = false;
                using (Microsoft.Web.Administration.ServerManager iisManager = new Microsoft.Web.Administration.ServerManager())
                {
                    foreach (Microsoft.Web.Administration.Site oSite in iisManager.Sites)
                    {
                        foreach (Microsoft.Web.Administration.Binding oBinding in oSite.Bindings)
                        {
                            log_to_file(String.Format("websiteadministration: Site {0} binding protocol {1} endpoint port {2}", oSite.Name, oBinding.Protocol, oBinding.EndPoint == null ? -1 : oBinding.EndPoint.Port));
                            // The protocol and the excluded site name are compared ignoring case,
                            // and a binding without an EndPoint is skipped.
                            if (oBinding.EndPoint != null && String.Compare(oBinding.Protocol, "http", true) == 0 && oBinding.EndPoint.Port == 80 && String.Compare(oSite.Name,"VelvodexWareWeb",true)!=0)
                            {
                                checkexist = true;
                 
                                break;
                            }
                        }
                        if (checkexist == true)
                        {
                            Microsoft.Web.Administration.Application appfordelete = null;
                            // The match is only remembered here and removed after the loop, so
                            // Applications is not changed while it is being enumerated. With
                            // several matches, the last one is removed.
                            foreach (var app in oSite.Applications)
                            {

                                log_to_file(string.Format("Applications {0} path {1}", app.ApplicationPoolName, app.Path));
                                if (String.Compare(app.Path, "/VisualGroups", true) == 0)
                                {
                                    appfordelete = app;
                                }
                            }
                            if (appfordelete != null)
                            {
                                log_to_file(String.Format("websiteadministration: going to remove {0}", appfordelete.Path));
                                oSite.Applications.Remove(appfordelete);
                                log_to_file(String.Format("websiteadministration: after going to remove {0}", appfordelete.Path));
                            }
                            log_to_file(String.Format("websiteadministration: before stopping {0}", oSite.Name));
                            oSite.Stop();
                            log_to_file(String.Format("websiteadministration: after stopping {0}", oSite.Name));

                            if (oSite.Name == "VelvodexWareWeb" || oSite.Name =="VelvodexPLUSVG")
                            {

                                log_to_file(String.Format("websiteadministration: before removing {0}", oSite.Name));
                                iisManager.Sites.Remove(oSite);
                            }
                            else
                            {
                                log_to_file(String.Format("websiteadministration: not removing {0}", oSite.Name));
                            }

                            log_to_file(String.Format("websiteadministration: after remove {0}", oSite.Name));
                            // One commit covers all edits on the matched site. The break right
                            // after ends the walk over Sites, which may just have lost an element.
                            iisManager.CommitChanges();
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log_to_file(String.Format("websiteadministration: Error in delete website: {0}", ex.Message));
                result = false;
            }

            return result;
        }


        private static void log_to_file(string message)
        {
            // ReSharper disable once StringLiteralTypo
            VGlogging.global_log_to_file("installer", message, 100000, 1);
        }

        /// <summary>
        /// Returns true, and sets name, when a site other than VelvodexWareWeb (any case) has an
        /// http binding on port 80. The breaks only leave the binding loop, so with several such
        /// sites name ends up as the last one enumerated. On an exception, the result found so far
        /// is returned.
        /// </summary>
        private static bool already_iis_site_80(ref string name)
        {
            bool result = false;
            log_to_file(String.Format("websiteadministration: already_iis_site_80"));
            try
            {
                using (Microsoft.Web.Administration.ServerManager iisManager = new Microsoft.Web.Administration.ServerManager())
                {
                    if (iisManager.Sites.Count > 0)
                    {
                        foreach (Microsoft.Web.Administration.Site oSite in iisManager.Sites)
                        {
                            foreach (Microsoft.Web.Administration.Binding oBinding in oSite.Bindings)
                            {

                                if (oBinding.EndPoint != null && String.Compare(oBinding.Protocol, "http", true) == 0 && oBinding.EndPoint.Port == 80)
                                {
                                    // If VelvodexWareWeb already exist... no problem
                                    if (String.Compare(oSite.Name, "VelvodexWareWeb", true) == 0)
                                        break;
                                    else
                                    {
                                        result = true;
                                        name = oSite.Name;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            } catch (Exception ex)
            {
                log_to_file(String.Format("websiteadministration: already_iis_site_80: exception found {0}", ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Reads installationpath from HKLM\SOFTWARE\Velvodex\VisualGroups. A missing key or value
        /// gives an empty string, which callers then use as a path prefix.
        /// </summary>
        private static string getinstallationpath()
        {
            string instpath = String.Empty;
            try
            {
                Microsoft.Win32.RegistryKey localmachine = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey vg = localmachine.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

                instpath = vg.GetValue("installationpath", "").ToString();
                vg.Close();
                localmachine.Close();
            }
            catch (Exception)
            {
                log_to_file(String.Format("websiteadministration: Error in getting get installationpath"));
            }
            return instpath;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it if absent. step records how far the write got,
        /// so the logged error shows which call failed.
        /// </summary>
        private static void write_websitename_to_registry(string name)
        {
            int step = 0;
            try
            {
                step = 1;
                Microsoft.Win32.RegistryKey currentuser = Microsoft.Win32.Registry.CurrentUser;
                step = 2;
                Microsoft.Win32.RegistryKey vg = currentuser.CreateSubKey("Software\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                step = 3;
                vg.SetValue("website_on_httpport", name);
                step = 4;
                vg.Close();
                step = 6;
                currentuser.Close();
                step = 7;
            }
            catch (Exception ex)
            {
                log_to_file(String.Format("websiteadministration: {0} error writing registry: {1} ", step, ex.Message));
            }
        }

        /// <summary>
        /// Ensures the VelvodexPLUSVisualGroupsAppPool pool exists. It then either re-points
        /// /VisualGroups on the first site already bound to http port 80, or creates a new port-80
        /// site and adds /VisualGroups there. Afterwards it sets HTTP logging for that application
        /// and, only when it created the site, starts sites bound to port 80. pos tracks progress
        /// for the error log, and orgpos is only logged.
        /// </summary>
        private static bool create_websites(int orgpos)
        {
            int pos = 1000;
            bool result = true;
            string foundname = String.Empty;
            bool defaultapppoolfound = false;
            string appfoundname = String.Empty;
            string instpath;
            bool velvodexwarewebfound = false;
            instpath = getinstallationpath();

            try
            {
                log_to_file(String.Format("websiteadministration: Start creating  website from position {0} ", orgpos));

                bool applicationpoolfound = false;
                bool checkexist = false;
                using (Microsoft.Web.Administration.ServerManager iisManager = new Microsoft.Web.Administration.ServerManager())
                {
                    pos = 2;
                    //Check if exist application pool. If not create
                    if (iisManager.ApplicationPools.Count > 0)
                    {
                        pos = 3;

                        foreach (Microsoft.Web.Administration.ApplicationPool ap in iisManager.ApplicationPools)
                        {
                            pos = 4;
                            if (String.Compare(ap.Name, "VelvodexPLUSVisualGroupsAppPool", true) == 0)
                            {
                                applicationpoolfound = true;
                                // An existing pool keeps its other settings; only 32-bit
                                // applications are switched on.
                                ap.Enable32BitAppOnWin64 = true;
                            }
                            if (String.Compare(ap.Name, "DefaultAppPool", true) == 0)
                            {
                                defaultapppoolfound = true;
                                appfoundname = ap.Name;
                            }
                        }

                        pos = 1000;
                        if (false == applicationpoolfound)
                        {
                            pos = 5;
                            // A new pool gets the v4.0 runtime and 32-bit support.
                            Microsoft.Web.Administration.ApplicationPool oApplicationPool = iisManager.ApplicationPools.Add("VelvodexPLUSVisualGroupsAppPool");
                            oApplicationPool.ManagedRuntimeVersion = "v4.0";
                            oApplicationPool.Enable32BitAppOnWin64 = true;
                        }

                        pos = 1001;
                        pos = 7;
                        log_to_file(String.Format("websiteadministration: Number of sites found {0}", iisManager.Sites.Count));
                        if (iisManager.Sites.Count > 0)
                        {
                            pos = 8;

                            foreach (Microsoft.Web.Administration.Site oSite in iisManager.Sites)
                            {
                                pos = 9;
                                // Noted so that a new site is not given a name that is already in
                                // use. Only sites visited before a port-80 match are checked.
                                if (String.Compare(oSite.Name, "VelvodexWareWeb", true) == 0)
                                    velvodexwarewebfound = true;
                                foreach (Microsoft.Web.Administration.Binding oBinding in oSite.Bindings)
                                {
                                    pos = 10;
                                    log_to_file(String.Format("websiteadministration: Site {0} binding protocol {1} endpoint port {2}", oSite.Name, oBinding.Protocol, oBinding.EndPoint == null ? -1 : oBinding.EndPoint.Port));
                                    pos = 101010;
                                    // The first http binding on port 80 decides, whether it
                                    // belongs to VelvodexWareWeb or to a foreign site;
                                    // /VisualGroups is attached to that site.
                                    if (oBinding.EndPoint != null && String.Compare(oBinding.Protocol, "http", true) == 0 && oBinding.EndPoint.Port == 80)
                                    {
                                        foundname = oSite.Name;
                                        checkexist = true;

                                        break;
                                    }
                                }
                                if (checkexist == true)
                                {
                                    Microsoft.Web.Administration.Application appfordelete =null;
                                    // The old /VisualGroups is found in the loop and removed
                                    // afterwards. It is then re-added, pointing at
                                    // instpath\iisfiles in the VisualGroups pool, with the break
                                    // ending the site walk.
                                    foreach (var app in oSite.Applications)
                                    {

                                        log_to_file(string.Format("websiteadministration: Applications {0} path {1}", app.ApplicationPoolName, app.Path));
                                        if (String.Compare(app.Path, "/VisualGroups", true) == 0)
                                        {
                                            appfordelete = app;
                                        }
                                    }
                                    if (appfordelete != null)
                                    {
                                        oSite.Applications.Remove(appfordelete);
                                    }
                                    oSite.Applications.Add("/VisualGroups", instpath + "\\iisfiles").ApplicationPoolName = "VelvodexPLUSVisualGroupsAppPool";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            log_to_file(String.Format("websiteadministration: No sites found"));
                        }


                     
                        // No site listens on http port 80, so a new one is made. It is named
                        // VelvodexWareWeb, or VelvodexPLUSVG when a VelvodexWareWeb site exists
                        // without a port-80 binding. Its root points at
                        // instpath\iisfileswithonlyonefile.
                        if (false == checkexist)
                        {
                            pos = 999;
                            //check if VelvodexWareWeb exist
                            if (false == velvodexwarewebfound)
                            {
                                    foundname = "VelvodexWareWeb";
                            }
                            else
                            {
                                    foundname = "VelvodexPLUSVG";
                            }
                            Microsoft.Web.Administration.Site newSite = iisManager.Sites.Add(foundname,
                            instpath + "\\iisfileswithonlyonefile", 80);
                            pos = 1999;

                                foundname = "VelvodexWareWeb";
                            // Applications on the new site default to DefaultAppPool if it exists,
                            // otherwise to the VisualGroups pool.
                            if (defaultapppoolfound == true)
                            {
                                newSite.ApplicationDefaults.ApplicationPoolName = appfoundname;
                            }
                            else
                            {

                                newSite.ApplicationDefaults.ApplicationPoolName = "VelvodexPLUSVisualGroupsAppPool";
                            }


                            // Committed first, so that the new site is present in the
                            // configuration a fresh ServerManager reads below.
                            iisManager.CommitChanges();

      
                            // The fresh manager finds the new site by the name chosen above
                            // (velvodexwarewebfound decides which) and adds /VisualGroups with its
                            // own commit.
                            using (Microsoft.Web.Administration.ServerManager iisManager1 = new Microsoft.Web.Administration.ServerManager())
                            {
                                foreach (Microsoft.Web.Administration.Site oSite in iisManager1.Sites)
                                {
                                    if (velvodexwarewebfound == false && String.Compare(oSite.Name, "VelvodexWareWeb", true) == 0 || velvodexwarewebfound == true && String.Compare(oSite.Name, "VelvodexPLUSVG", true) == 0)
                                    {
                                        log_to_file(String.Format("websiteadministration: Going to add new application with name \"/VisualGroups\" and path {0} on port 80", instpath + "\\iisfiles"));
                                        oSite.Applications.Add("/VisualGroups", instpath + "\\iisfiles").ApplicationPoolName = "VelvodexPLUSVisualGroupsAppPool";
                                        iisManager1.CommitChanges();
                                    }
                                }
                                iisManager1.CommitChanges();
                            }
                   
                            newSite.Applications.Add("/VisualGroups", instpath + "\\iisfiles").ApplicationPoolName = "VelvodexPLUSVisualGroupsAppPool";

                        }
                        else
                            iisManager.CommitChanges();
                    }



                    // Failures here are only logged and leave result unchanged. At location
                    // "{foundname}/VisualGroups", dontLog true switches HTTP logging off and
                    // selectiveLogging is set to LogError.
                    try
                    {
                        log_to_file(string.Format("websiteadministration: Going to set loglevel for {0}/VisualGroups", foundname));
                        using (Microsoft.Web.Administration.ServerManager oServermanager = new Microsoft.Web.Administration.ServerManager())
                        {
                            Microsoft.Web.Administration.ConfigurationSection vgHttpLoggingElement = oServermanager.GetApplicationHostConfiguration().GetSection("system.webServer/httpLogging", string.Format("{0}/VisualGroups", foundname));
                            vgHttpLoggingElement["selectiveLogging"] = "LogError";
                            vgHttpLoggingElement["dontLog"] = true;
                            oServermanager.CommitChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        log_to_file(string.Format("websiteadministration: Error in setting loglevel {0}", ex.Message));
                    }

                    //start site only when not already there

                    if (!checkexist)
                    {
                        using (Microsoft.Web.Administration.ServerManager iisManager1 = new Microsoft.Web.Administration.ServerManager())
                        {
                            if (iisManager1.Sites.Count > 0)
                            {
                                pos = 8;

                                foreach (Microsoft.Web.Administration.Site oSite in iisManager1.Sites)
                                {
                                    pos = 9;
                                    foreach (Microsoft.Web.Administration.Binding oBinding in oSite.Bindings)
                                    {
                                        pos = 10;
                                        log_to_file(String.Format("websiteadministration: Site {0} binding protocol {1} endpoint port {2}", oSite.Name, oBinding.Protocol, oBinding.EndPoint == null ? -1 : oBinding.EndPoint.Port));
                                        pos = 101010;
                                        if (oBinding.EndPoint != null && String.Compare(oBinding.Protocol, "http", true) == 0 && oBinding.EndPoint.Port == 80)
                                        {
                                            log_to_file(String.Format("websiteadministration: Start the website"));
                                            oSite.Start();
                                            log_to_file(String.Format("websiteadministration: End staring the website."));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // pos is written in front of the text so the log shows the last step reached, e.g.
                // "websiteadministration: 9Error in starting website : ...".
                log_to_file(String.Format("websiteadministration: {1}Error in starting website : {0}", ex.Message, pos));
                result = false;
            }

            return result;

        }

        /// <summary>
        /// Removes /VisualGroups from every site with an http binding on port 80, then deletes the
        /// VelvodexPLUSVisualGroupsAppPool pool, with one CommitChanges for both. The sites
        /// themselves stay. Nothing is changed when IIS has no sites. Returns false, logging pos,
        /// on any exception.
        /// </summary>
        private static bool remove_current_installation()
        {
            int pos = 100;
            bool result = true;
            log_to_file(String.Format("websiteadministration: remove_current_installation()"));

            try
            {
                using (Microsoft.Web.Administration.ServerManager iisManager1 = new Microsoft.Web.Administration.ServerManager())
                {
                    pos = 2;
                    if (iisManager1.Sites.Count > 0)
                    {
                        pos = 8;

                        foreach (Microsoft.Web.Administration.Site oSite in iisManager1.Sites)
                        {
                            pos = 9;
                            foreach (Microsoft.Web.Administration.Binding oBinding in oSite.Bindings)
                            {
                                pos = 10;
                                log_to_file(String.Format("websiteadministration: Site {0} binding protocol {1} endpoint port {2}", oSite.Name, oBinding.Protocol, oBinding.EndPoint == null ? -1 : oBinding.EndPoint.Port));
                                pos = 101010;
                                if (oBinding.EndPoint != null && String.Compare(oBinding.Protocol, "http", true) == 0 && oBinding.EndPoint.Port == 80)
                                {
                                    log_to_file(String.Format("websiteadministration: Site {0} binding protocol {1} endpoint port {2} found.",
                                        oSite.Name, oBinding.Protocol, oBinding.EndPoint == null?-1:oBinding.EndPoint.Port));
                                    Microsoft.Web.Administration.Application appfordelete = null;
                                    if (oSite.Applications.Count > 0)
                                    {
                                        foreach (Microsoft.Web.Administration.Application app in oSite.Applications)
                                        {
                                            log_to_file(string.Format("websiteadministration: Applications {1} withapplication pool {0}", app.ApplicationPoolName, app.Path));
                                            if (String.Compare(app.Path, "/VisualGroups", true) == 0)
                                            {
                                                appfordelete = app;
                                                // Only the first /VisualGroups entry is taken, and
                                                // the loop ends before Remove, so the collection is
                                                // not changed while being enumerated.
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        log_to_file(string.Format("websiteadministration: No applications found for website {0}", oSite.Name));
                                    }
                                    if (appfordelete != null)
                                    {
                                        log_to_file(string.Format("websiteadministration: Before removing application {1} from website  {0}. ", oSite.Name, appfordelete.Path));
                                        oSite.Applications.Remove(appfordelete);
                                    }
                                    // Ends this site's binding loop; the outer loop goes on to the
                                    // next site.
                                    break;
                                }
                            }
                        }

                        Microsoft.Web.Administration.ApplicationPool poolfordelete = null;
                        // The pool is found in the loop and removed after it, so ApplicationPools
                        // is not changed while enumerated.
                        foreach (Microsoft.Web.Administration.ApplicationPool ap in iisManager1.ApplicationPools)
                        {
                            pos = 4;
                            if (String.Compare(ap.Name, "VelvodexPLUSVisualGroupsAppPool", true) == 0)
                            {
                                poolfordelete = ap;
                            }
                        }
                        if (poolfordelete != null)
                        {
                            log_to_file(string.Format("websiteadministration: Before removing applicationpool {0} . ", poolfordelete.Name));
                            iisManager1.ApplicationPools.Remove(poolfordelete);
                        }

                        iisManager1.CommitChanges();
                    }
                }
            } catch (Exception ex)
            {
                log_to_file(string.Format("websiteadministration: error removing iis application pos {1} : {0}", ex.Message, pos));
                result = false;
            }
            return result;
        }
    }
}
