// Stand-in for Microsoft.Web.Administration (IIS's management API), which no registry here serves.
// It reads the sites from IIS's own configuration file,
// %windir%\System32\inetsrv\config\applicationHost.config, and throws when that file can't be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public class ServerManager : IDisposable
    {
        public ServerManager()
        {
            var path = Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "inetsrv", "config", "applicationHost.config");
            Sites = XDocument.Load(path).Descendants("sites").Elements("site").Select(s => new Site(s)).ToList();
        }

        public IList<Site> Sites { get; }

        /// <summary>
        /// The file is read whole when the manager is made, so nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Site
    {
        internal Site(XElement site)
        {
            Name = (string)site.Attribute("name");
            State = (string)site.Attribute("serverAutoStart") == "false" ? ObjectState.Stopped : ObjectState.Started;
            Bindings = site.Descendants("binding").Select(b => new Binding((string)b.Attribute("bindingInformation"))).ToList();
        }

        public string Name { get; }

        public ObjectState State { get; }

        public IList<Binding> Bindings { get; }
    }

    public class Binding
    {
        internal Binding(string bindingInformation)
        {
            BindingInformation = bindingInformation ?? string.Empty;
        }

        /// <summary>
        /// As written in the file: IP:port:host.
        /// </summary>
        public string BindingInformation { get; }

        public string Host => BindingInformation.Split(new[] { ':' }, 3).ElementAtOrDefault(2) ?? string.Empty;
    }
}
