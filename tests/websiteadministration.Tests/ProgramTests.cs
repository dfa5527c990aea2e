/*
 * Tests the websiteadministration program end to end. Each test writes an IIS configuration, runs
 * the program in one mode as a separate process, and checks the exit code and what the program
 * left in the configuration file, the registry or a trace log. The constructor writes the
 * installation path the program reads from the local machine registry. Dispose removes that key,
 * the per-user key in which check leaves its findings, and the temporary configuration, so every
 * test starts from the same state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace websiteadministration.Tests
{
    // Starts websiteadministration.exe with mono on a temporary applicationHost.config of the IIS stand-in.
    // The tests share Mono's registry, so they stay in one class and run one after another.
    public class ProgramTests : IDisposable
    {
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "websiteadministration.exe");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty temporary
        /// file, which it must fill through WriteConfig or by hand before running the program.
        /// </summary>
        private readonly string config = Path.GetTempFileName();

        public ProgramTests()
        {
            // The create test expects this path as the base of the application's physical folder,
            // giving C:\VG\iisfiles.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Velvodex\VisualGroups"))
                key.SetValue("installationpath", @"C:\VG");
        }

        public void Dispose()
        {
            // Passing false lets Dispose succeed when a test never made the key; the per-user key,
            // for instance, only appears once check has found a foreign site on port 80.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Velvodex\VisualGroups", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Velvodex\VisualGroups", false);
            File.Delete(config);
        }

        private int Run(string mode, string exe = null)
        {
            // The executable path is quoted so that folders with spaces survive. UseShellExecute
            // must be false for EnvironmentVariables to reach the child process.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe ?? Exe, mode)) { UseShellExecute = false };
            start.EnvironmentVariables["IIS_APPHOST_CONFIG"] = config;
            using (Process process = Process.Start(start))
            {
                // This waits with no timeout, so a program that hangs stalls the test run.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Each site is "name=bindingInformation", with its root application.
        private void WriteConfig(params string[] sites)
        {
            // "Default Web Site=*:80:" becomes a site named "Default Web Site" with an http
            // binding "*:80:" and a root application. An argument without '=' throws at index 1.
            // The file holds only DefaultAppPool, with no location elements and no
            // serverAutoStart, so any of these found later came from the program.
            new XDocument(new XElement("configuration", new XElement("system.applicationHost",
                new XElement("applicationPools", new XElement("add", new XAttribute("name", "DefaultAppPool"))),
                new XElement("sites", sites.Select(s => new XElement("site", new XAttribute("name", s.Split('=')[0]),
                    new XElement("application", new XAttribute("path", "/")),
                    new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", s.Split('=')[1]))))))))).Save(config);
        }

        /// <summary>
        /// SingleOrDefault gives null for an absent site, which the removal tests assert on. It
        /// throws if two sites share the name.
        /// </summary>
        private XElement Site(string name) => XDocument.Load(config).Descendants("site").SingleOrDefault(s => (string)s.Attribute("name") == name);

        /// <summary>
        /// The site must exist; passing the null from Site throws rather than returning null.
        /// </summary>
        private static XElement VisualGroups(XElement site) => site.Elements("application").SingleOrDefault(a => (string)a.Attribute("path") == "/VisualGroups");

        /// <summary>
        /// Descendants("add") matches every add element in the file, and only the name filter
        /// narrows it to the pool.
        /// </summary>
        private XElement Pool() => XDocument.Load(config).Descendants("add").SingleOrDefault(a => (string)a.Attribute("name") == "VelvodexPLUSVisualGroupsAppPool");

        [Fact]
        public void CheckReportsAForeignSiteOnPort80()
        {
            // Even with VelvodexWareWeb also on port 80, another site bound there makes check exit
            // with 253 and store that site's name. Check exits with 0 once only VelvodexWareWeb
            // holds port 80.
            WriteConfig("VelvodexWareWeb=*:80:", "Default Web Site=*:80:");
            Assert.Equal(253, Run("check"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Velvodex\VisualGroups"))
                Assert.Equal("Default Web Site", key.GetValue("website_on_httpport"));

            WriteConfig("VelvodexWareWeb=*:80:", "Default Web Site=*:8080:");
            Assert.Equal(0, Run("check"));
        }

        [Fact]
        public void CreateAddsAndStartsVelvodexWareWebWhereNoSiteBindsPort80()
        {
            WriteConfig("Default Web Site=*:8080:");
            Assert.Equal(0, Run("create"));

            XElement site = Site("VelvodexWareWeb");
            Assert.Equal("*:80:", (string)site.Element("bindings").Element("binding").Attribute("bindingInformation"));
            Assert.Equal("true", (string)site.Attribute("serverAutoStart"));
            Assert.Equal("VelvodexPLUSVisualGroupsAppPool", (string)VisualGroups(site).Attribute("applicationPool"));
            Assert.Equal(@"C:\VG\iisfiles", (string)VisualGroups(site).Element("virtualDirectory").Attribute("physicalPath"));
            Assert.Equal("v4.0", (string)Pool().Attribute("managedRuntimeVersion"));
            Assert.Equal("true", (string)Pool().Attribute("enable32BitAppOnWin64"));
            // The logging settings sit under a location keyed "VelvodexWareWeb/VisualGroups", site
            // name then application.
            XElement logging = XDocument.Load(config).Descendants("location").Single(l => (string)l.Attribute("path") == "VelvodexWareWeb/VisualGroups").Descendants("httpLogging").Single();
            Assert.Equal("LogError", (string)logging.Attribute("selectiveLogging"));
            Assert.Equal("true", (string)logging.Attribute("dontLog"));
        }

        [Fact]
        public void CreatePutsTheApplicationOnTheSiteOnPort80()
        {
            WriteConfig("Default Web Site=*:80:");
            Assert.Equal(0, Run("create"));
            Assert.Equal("VelvodexPLUSVisualGroupsAppPool", (string)VisualGroups(Site("Default Web Site")).Attribute("applicationPool"));
            Assert.Null(Site("VelvodexWareWeb"));
        }

        [Fact]
        public void DeleteRemovesTheApplicationAndStopsTheSite()
        {
            WriteConfig("Default Web Site=*:80:");
            Assert.Equal(0, Run("create"));
            Assert.Equal(0, Run("delete"));
            Assert.Null(VisualGroups(Site("Default Web Site")));
            Assert.Equal("false", (string)Site("Default Web Site").Attribute("serverAutoStart"));
        }

        [Fact]
        public void DeleteRemovesTheSiteThatCreateAdded()
        {
            // With VelvodexWareWeb present but on port 8080, create adds a separate site
            // VelvodexPLUSVG, and delete removes only that one.
            WriteConfig("VelvodexWareWeb=*:8080:");
            Assert.Equal(0, Run("create"));
            Assert.NotNull(VisualGroups(Site("VelvodexPLUSVG")));
            Assert.Equal(0, Run("delete"));
            Assert.Null(Site("VelvodexPLUSVG"));
            Assert.NotNull(Site("VelvodexWareWeb"));
        }

        [Fact]
        public void RemoveCurrentRemovesTheApplicationAndThePool()
        {
            WriteConfig("Default Web Site=*:80:");
            Assert.Equal(0, Run("create"));
            Assert.Equal(0, Run("removecurrent"));
            Assert.Null(VisualGroups(Site("Default Web Site")));
            Assert.Null(Pool());
        }

        [Fact]
        public void WithoutIisCheckStopsAndCreateLoadsItsOwnCopy()
        {
            WriteConfig("Default Web Site=*:80:");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The executable is copied alone, without Microsoft.Web.Administration.dll beside it,
            // so check exits with 255.
            File.Copy(Exe, Path.Combine(folder, "websiteadministration.exe"));
            try
            {
                Assert.Equal(255, Run("check", Path.Combine(folder, "websiteadministration.exe")));

                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Administration.dll"), Path.Combine(folder, "websiteadministration.Microsoft.Web.Administration.dll"));
                Assert.Equal(0, Run("create", Path.Combine(folder, "websiteadministration.exe")));
                Assert.NotNull(VisualGroups(Site("Default Web Site")));
            }
            finally
            {
                // The folder is removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TracingWritesOnlyAtOrAboveTheMessageLevel()
        {
            WriteConfig("Default Web Site=*:80:");
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // Dispose deletes the whole VisualGroups tree, this Tracing subkey included, so the
            // trace settings do not reach other tests.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Velvodex\VisualGroups\installer\CurrentVersion\Tracing"))
            {
                key.SetValue("logfile", log);
                key.SetValue("installer", "1");
            }
            // The exit code is ignored here; only the log matters.
            Run("check");
            Assert.Contains("L(1) websiteadministration: Starting main program websiteadministration from pos 100000.", File.ReadAllText(log));

            // Truncating the log makes the second run's output checked on its own.
            File.WriteAllText(log, "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Velvodex\VisualGroups\installer\CurrentVersion\Tracing"))
                key.SetValue("installer", "0");
            Run("check");
            Assert.Equal("", File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void CreateFailsOnAnUnreadableConfig()
        {
            File.WriteAllText(config, "not xml");
            Assert.Equal(251, Run("create"));
        }
    }
}
