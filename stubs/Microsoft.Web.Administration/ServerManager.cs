// Stand-in for IIS's Microsoft.Web.Administration, which needs IIS on Windows: it keeps the sites,
// application pools and locations in an applicationHost.config file in IIS's own layout, found through
// the environment variable IIS_APPHOST_CONFIG, else beside the program. Only the members websiteadministration calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// The empty Dispose releases nothing here; the real ServerManager frees the configuration
    /// objects it holds.
    /// </summary>
    public class ServerManager : IDisposable
    {
        private readonly XDocument document = XDocument.Load(ConfigPath);

        internal static string ConfigPath
        {
            get { return Environment.GetEnvironmentVariable("IIS_APPHOST_CONFIG") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config"); }
        }

        public SiteCollection Sites => new SiteCollection(document.Root.Element("system.applicationHost").Element("sites"));

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(document.Root.Element("system.applicationHost").Element("applicationPools"));

        public Configuration GetApplicationHostConfiguration() => new Configuration(document.Root);

        public void CommitChanges() => document.Save(ConfigPath);

        public void Dispose()
        {
        }
    }

    public class ElementCollection<T> : IEnumerable<T>
    {
        private readonly XElement parent;
        private readonly string tag;
        private readonly Func<XElement, T> wrap;
        private readonly Func<T, XElement> unwrap;

        internal ElementCollection(XElement parent, string tag, Func<XElement, T> wrap, Func<T, XElement> unwrap)
        {
            this.parent = parent;
            this.tag = tag;
            this.wrap = wrap;
            this.unwrap = unwrap;
        }

        public int Count => parent.Elements(tag).Count();

        public IEnumerator<T> GetEnumerator() => parent.Elements(tag).Select(wrap).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Remove(T item) => unwrap(item).Remove();

        protected T AddElement(params object[] content)
        {
            XElement element = new XElement(tag, content);
            parent.Add(element);
            return wrap(element);
        }
    }

    public class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site", e => new Site(e), s => s.element)
        {
        }

        public Site Add(string name, string physicalPath, int port)
        {
            Site site = AddElement(new XAttribute("name", name),
                new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:" + port + ":"))));
            site.Applications.Add("/", physicalPath);
            return site;
        }
    }

    public class Site
    {
        internal readonly XElement element;

        internal Site(XElement element)
        {
            this.element = element;
        }

        public string Name => (string)element.Attribute("name");

        public ElementCollection<Binding> Bindings => new ElementCollection<Binding>(element.Element("bindings") ?? new XElement("bindings"), "binding", e => new Binding(e), b => b.element);

        public ApplicationCollection Applications => new ApplicationCollection(element);

        public ApplicationDefaults ApplicationDefaults => new ApplicationDefaults(element);

        // As in IIS, starting and stopping take effect at once, without CommitChanges.
        public void Start() => SetState(true);

        public void Stop() => SetState(false);

        /// <summary>
        /// Unlike IIS, whose Start and Stop act on the running site through its service and leave
        /// serverAutoStart alone, this stub only records the state as serverAutoStart. It writes
        /// the state onto this element and also into a freshly loaded copy of the file, which it
        /// saves at once.
        /// </summary>
        private void SetState(bool started)
        {
            element.SetAttributeValue("serverAutoStart", started);
            XDocument file = XDocument.Load(ServerManager.ConfigPath);
            file.Descendants("site").First(s => (string)s.Attribute("name") == Name).SetAttributeValue("serverAutoStart", started);
            file.Save(ServerManager.ConfigPath);
        }
    }

    public class ApplicationDefaults
    {
        private readonly XElement site;

        internal ApplicationDefaults(XElement site)
        {
            this.site = site;
        }

        /// <summary>
        /// This property can only be set here, while the real one can also be read.
        /// </summary>
        public string ApplicationPoolName
        {
            set
            {
                if (site.Element("applicationDefaults") == null)
                    site.Add(new XElement("applicationDefaults"));
                site.Element("applicationDefaults").SetAttributeValue("applicationPool", value);
            }
        }
    }

    public class Binding
    {
        internal readonly XElement element;

        internal Binding(XElement element)
        {
            this.element = element;
        }

        public string Protocol => (string)element.Attribute("protocol");

        // bindingInformation is "ip:port:host", with * for all addresses.
        public IPEndPoint EndPoint
        {
            get
            {
                Match match = Regex.Match((string)element.Attribute("bindingInformation") ?? "", @"^(.+):(\d{1,5}):[^:]*$");
                IPAddress address = IPAddress.Any;
                if (!match.Success || (match.Groups[1].Value != "*" && !IPAddress.TryParse(match.Groups[1].Value, out address)))
                    return null;
                return new IPEndPoint(address, int.Parse(match.Groups[2].Value));
            }
        }
    }

    public class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", e => new Application(e), a => a.element)
        {
        }

        public Application Add(string path, string physicalPath)
        {
            return AddElement(new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
        }
    }

    public class Application
    {
        internal readonly XElement element;

        internal Application(XElement element)
        {
            this.element = element;
        }

        public string Path => (string)element.Attribute("path");

        public string ApplicationPoolName
        {
            get { return (string)element.Attribute("applicationPool"); }
            set { element.SetAttributeValue("applicationPool", value); }
        }
    }

    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add", e => new ApplicationPool(e), p => p.element)
        {
        }

        public ApplicationPool Add(string name) => AddElement(new XAttribute("name", name));
    }

    public class ApplicationPool
    {
        internal readonly XElement element;

        internal ApplicationPool(XElement element)
        {
            this.element = element;
        }

        public string Name => (string)element.Attribute("name");

        public string ManagedRuntimeVersion
        {
            set { element.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public bool Enable32BitAppOnWin64
        {
            set { element.SetAttributeValue("enable32BitAppOnWin64", value); }
        }
    }

    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        // The section as it stands in <location path="..."> (made where missing), e.g. "system.webServer/httpLogging".
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement element = root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (element == null)
                root.Add(element = new XElement("location", new XAttribute("path", locationPath)));
            foreach (string name in sectionPath.Split('/'))
            {
                if (element.Element(name) == null)
                    element.Add(new XElement(name));
                element = element.Element(name);
            }
            return new ConfigurationSection(element);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement element;

        internal ConfigurationSection(XElement element)
        {
            this.element = element;
        }

        public object this[string attributeName]
        {
            set { element.SetAttributeValue(attributeName, value); }
        }
    }
}
