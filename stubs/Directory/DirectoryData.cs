// Stand-in for the domain controller and the machine's local accounts, which these machines lack.
// Its data is one plain XML file, named by DIRECTORY_STANDIN_FILE or else directory.xml beside
// this assembly.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    internal static class DirectoryData
    {
        internal static string FilePath =>
            Environment.GetEnvironmentVariable("DIRECTORY_STANDIN_FILE")
            ?? Path.Combine(Path.GetDirectoryName(typeof(DirectoryData).Assembly.Location), "directory.xml");

        internal static XDocument Load() => XDocument.Load(FilePath);

        /// <summary>The domain element, or null when the file has none (no domain reachable).</summary>
        internal static XElement Domain(XDocument doc) => doc.Root.Element("domain");

        /// <summary>
        /// Finds an account given as name, DOMAIN\name or name@domain among the container's accounts.
        /// </summary>
        internal static XElement FindAccount(XElement container, string user)
        {
            if (container == null || user == null)
                return null;
            var domain = container.Name == "domain" ? container : null;
            var name = user;
            var slash = user.IndexOf('\\');
            var at = user.IndexOf('@');
            if (slash >= 0 || at >= 0)
            {
                var qualifier = slash >= 0 ? user.Substring(0, slash) : user.Substring(at + 1);
                if (domain == null || !IsDomainName(domain, qualifier))
                    return null;
                name = slash >= 0 ? user.Substring(slash + 1) : user.Substring(0, at);
            }
            return container.Elements("account").FirstOrDefault(a => Same((string)a.Attribute("name"), name));
        }

        /// <summary>True when the user is one of the container's accounts and the password is its own.</summary>
        internal static bool Authenticates(XElement container, string user, string password)
        {
            var account = FindAccount(container, user);
            return account != null && (string)account.Attribute("password") == password;
        }

        internal static bool IsDomainName(XElement domain, string name) =>
            Same((string)domain.Attribute("dns"), name) || Same((string)domain.Attribute("netbios"), name);

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
