// Stand-in for System.DirectoryServices.AccountManagement over the directory stand-in's data file:
// only what the account custom actions call.
using System;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain
    }

    public enum IdentityType
    {
        SamAccountName
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    public class PrincipalContext : IDisposable
    {
        internal readonly ContextType ContextType;
        internal readonly XDocument Document;
        internal readonly XElement Container;

        public PrincipalContext(ContextType contextType) : this(contextType, null)
        {
        }

        /// <summary>
        /// A domain context needs the directory's domain (by DNS or NetBIOS name, or the machine's
        /// own domain when no name is given); any other domain can't be contacted.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            Document = DirectoryData.Load();
            if (contextType == ContextType.Machine)
            {
                Container = Document.Root.Element("machine");
                return;
            }
            Container = DirectoryData.Domain(Document);
            if (Container == null || (name != null && !DirectoryData.IsDomainName(Container, name)))
                throw new PrincipalServerDownException($"The server could not be contacted: {name ?? "(machine domain)"}");
        }

        public bool ValidateCredentials(string userName, string password)
        {
            return DirectoryData.Authenticates(Container, userName, password);
        }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal
    {
        public string UserPrincipalName { get; private set; }

        /// <summary>Null when the context holds no such account.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var account = DirectoryData.FindAccount(context.Container, identityValue);
            return account == null ? null : new UserPrincipal { UserPrincipalName = (string)account.Attribute("upn") };
        }
    }

    public class GroupPrincipal
    {
        private readonly PrincipalContext _context;
        private readonly XElement _group;

        private GroupPrincipal(PrincipalContext context, XElement group)
        {
            _context = context;
            _group = group;
            Members = new PrincipalCollection(group);
        }

        public PrincipalCollection Members { get; }

        /// <summary>Null when the context holds no group of that name.</summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var group = context.Container?.Elements("group").FirstOrDefault(g => DirectoryData.Same((string)g.Attribute("name"), identityValue));
            return group == null ? null : new GroupPrincipal(context, group);
        }

        /// <summary>Writes the membership back to the data file.</summary>
        public void Save()
        {
            _context.Document.Save(DirectoryData.FilePath);
        }
    }

    public class PrincipalCollection
    {
        private readonly XElement _group;

        internal PrincipalCollection(XElement group)
        {
            _group = group;
        }

        /// <summary>
        /// Adds the account that the context resolves, as DOMAIN\name for a domain account.
        /// </summary>
        public void Add(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var account = DirectoryData.FindAccount(context.Container, identityValue)
                ?? throw new InvalidOperationException($"No principal matching {identityValue} was found.");
            var name = (string)account.Attribute("name");
            if (context.ContextType == ContextType.Domain)
                name = (string)context.Container.Attribute("netbios") + "\\" + name;
            _group.Add(new XElement("member", name));
        }
    }
}
