// Stand-in for System.DirectoryServices.DirectoryEntry over the directory stand-in's data file:
// the bind, rootDSE's defaultNamingContext and the partitions entry's children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace System.DirectoryServices
{
    public enum AuthenticationTypes
    {
        Secure
    }

    public class DirectoryEntry : IDisposable
    {
        private readonly string _path;
        private readonly string _user;
        private readonly string _password;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// The authenticationType argument is ignored here, unlike DirectoryServices, where it
        /// decides how the bind authenticates.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            _path = path;
            _user = username;
            _password = password;
        }

        private DirectoryEntry(Dictionary<string, object> values)
        {
            _values = values;
        }

        /// <summary>
        /// The bind: the path's host must be the directory's domain and the credentials one of its
        /// accounts; otherwise it throws, as a failed bind does.
        /// </summary>
        public object NativeObject
        {
            get
            {
                // Returns this entry itself, where the real class returns the underlying ADSI
                // object.
                Bind();
                return this;
            }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (_path == null)
                    return new PropertyCollection(_values);
                var domain = Bind();
                var values = new Dictionary<string, object>();
                // Only rootDSE's defaultNamingContext is filled in here; the real class exposes
                // every attribute the entry has.
                if (DistinguishedName.Equals("rootDSE", StringComparison.OrdinalIgnoreCase))
                    values["defaultNamingContext"] = NamingContext(domain);
                return new PropertyCollection(values);
            }
        }

        /// <summary>The partitions entry holds one child for the domain.</summary>
        public IEnumerable Children
        {
            get
            {
                var domain = Bind();
                var partitions = "CN=Partitions,CN=Configuration," + NamingContext(domain);
                if (!DistinguishedName.Replace(" ", "").Equals(partitions.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                    return new DirectoryEntry[0];
                return new[] { new DirectoryEntry(new Dictionary<string, object>
                {
                    ["nCName"] = NamingContext(domain),
                    ["NetBIOSName"] = (string)domain.Attribute("netbios")
                }) };
            }
        }

        /// <summary>The path after its scheme: host, then an optional "/" and distinguished name.</summary>
        private string HostAndName => _path.Substring(_path.IndexOf("://", StringComparison.Ordinal) + 3);

        private string Host => HostAndName.Split('/')[0];

        private string DistinguishedName
        {
            get
            {
                var slash = HostAndName.IndexOf('/');
                return slash < 0 ? string.Empty : HostAndName.Substring(slash + 1);
            }
        }

        private static string NamingContext(Xml.Linq.XElement domain) =>
            string.Join(",", ((string)domain.Attribute("dns")).Split('.').Select(part => "DC=" + part));

        /// <summary>
        /// A failed bind throws InvalidOperationException or UnauthorizedAccessException here,
        /// where the real class throws COM exceptions.
        /// </summary>
        private Xml.Linq.XElement Bind()
        {
            if (_path == null || _path.IndexOf("://", StringComparison.Ordinal) < 0)
                throw new InvalidOperationException($"Unknown directory path: {_path}");
            var domain = DirectoryData.Domain(DirectoryData.Load());
            if (domain == null || !DirectoryData.IsDomainName(domain, Host))
                throw new InvalidOperationException($"The server is not operational: {Host}");
            if (!DirectoryData.Authenticates(domain, _user, _password))
                throw new UnauthorizedAccessException("The user name or password is incorrect.");
            return domain;
        }

        /// <summary>
        /// Disposing does nothing here, where the real class releases its native object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, object> _values;

        internal PropertyCollection(Dictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyValueCollection this[string propertyName] =>
            new PropertyValueCollection(_values.TryGetValue(propertyName, out var value) ? new[] { value } : new object[0]);
    }

    public class PropertyValueCollection
    {
        private readonly object[] _values;

        internal PropertyValueCollection(object[] values)
        {
            _values = values;
        }

        public object this[int index] => _values[index];
    }
}
