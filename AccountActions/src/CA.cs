/*
 * Installer custom actions that check the accounts and SQL Server details entered during setup;
 * they read their inputs from session properties and write their outcomes back as properties.
 * ValidateADAccount binds to a directory path with the given credentials through Domain.
 * ValidateServiceAccount first checks the service credentials against the domain and then the
 * local machine. It then makes sure the account is a local Administrator and, under Windows
 * authentication, gives it a database user with read and write roles through Database. TestSQL
 * opens a connection to the master database with the SQL admin settings. Errors are logged, shown
 * in message boxes, and some let the user choose to continue.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Windows.Forms;

namespace AccountActions
{
    /// <summary>
    /// Entry points marked with the attribute are the actions the installer calls; each reads its
    /// inputs from the session and reports through its return value plus a TRUE/FALSE or 1/0
    /// property.
    /// </summary>
    public class CustomAction
    {
        [CustomAction]
        public static ActionResult ValidateADAccount(Session session)
        {
            if (string.IsNullOrWhiteSpace(session["AD_SERVER_PROP"])
                || string.IsNullOrWhiteSpace(session["AD_USER_PROP"])
                || string.IsNullOrWhiteSpace(session["AD_PW_PROP"]))
            {
                return ActionResult.Failure;
            }

            var path = session["AD_SERVER_PROP"];
            var user = session["AD_USER_PROP"];
            var pw = session["AD_PW_PROP"];

            session.Log("Validating the AD account");
            session.Log("Domain: {0}", path);
            session.Log("User: {0}", user);

            var result = Domain.ValidateAccount(path, user, pw, session);
            // Records the bind outcome as a string property so later installer steps can test it;
            // any result other than Failure counts as TRUE.
            session["ValADAccount_Prop"] = (ActionResult.Failure == result) ? "FALSE" : "TRUE";
            return result;
        }
        [CustomAction]
        public static ActionResult ValidateServiceAccount(Session session)
        {
            if (string.IsNullOrWhiteSpace(session["SERVICE_DOMAIN_PROP"]) 
                || string.IsNullOrWhiteSpace(session["SERVICE_USER_PROP"]) 
                || string.IsNullOrWhiteSpace(session["SERVICE_PW_PROP"]) 
                || string.IsNullOrWhiteSpace(session["AUTH_SCHEME_PROP"]))
            {
                return ActionResult.Failure;
            }
            var domain     = session["SERVICE_DOMAIN_PROP"];
            var user       = session["SERVICE_USER_PROP"];
            var pw         = session["SERVICE_PW_PROP"];

            // Rejected credentials report FALSE; accepted ones go on to the local admin and
            // database checks, which give the result.
            if (ActionResult.Failure == ValidateCredentials(user, pw, session))
            {
                session["ValSvcAccount_Prop"] = "FALSE";
                return ActionResult.Failure;
            }
            return CheckServiceAccount(user, domain, session);
        }

        /// <summary>
        /// Domain validation comes first and the local machine is only a fallback. An unreachable
        /// domain server counts the same as rejected credentials. Any other exception from either
        /// check lands in the outer catch and returns Failure, in which case the machine check may
        /// never run.
        /// </summary>
        private static ActionResult ValidateCredentials(string user, string password, Session session)
        {
            try
            {
                bool valid = true;

                // The parameterless PrincipalContext uses the domain this computer belongs to, so
                // a machine outside a domain ends up in the catch or in the outer handler.
                try
                {
                    // Test AD/LDAP credentials
                    using (var contextDomain = new PrincipalContext(ContextType.Domain))
                    {
                        valid = contextDomain.ValidateCredentials(user, password);
                    };
                }
                catch (PrincipalServerDownException)
                {
                    valid = false;
                };
                // Reached for wrong domain credentials or a downed domain server; the same name
                // and password are then tried as a local machine account.
                if (!valid)
                {
                    session.Log("Unable to validate " + user + " against domain, trying to validate against local accounts.");
                    // Test local/machine context
                    using (var contextMachine = new PrincipalContext(ContextType.Machine))
                    {
                        valid = contextMachine.ValidateCredentials(user, password);
                    };
                }

                if (valid)
                {
                    return ActionResult.Success;
                }
                else
                {
                    session.Log("Unable to validate " + user + " against domain or machine accounts");
                    // Both contexts rejected the credentials; the user is told, and the method
                    // falls through to the shared Failure return.
                    MessageBox.Show($"Unable to validate credentials as domain or local user account.  Please check the username/password.");
                }
            }
            catch (Exception ex)
            {
                session.Log("Exception in ValidateCredentials: " + ex.Message);
                MessageBox.Show("Error validating credentials: " + ex.Message);
            }
            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult TestSQL(Session session)
        {
            try
            {
                var server = session["SQL_SERVER_PROP"];

                // The inner catch names the server in its message; the outer catch handles
                // anything thrown before or outside the connection test.
                try
                {
                    if (Database.TestSQLConnection(session))
                    {
                        session.Log("Successfully connected to " + server);
                        session["SqlConnectionOK"] = "1";
                        return ActionResult.Success;
                    }
                }
                catch (Exception ex)
                {
                    session.Log("Error connecting to " + server + Environment.NewLine
                                + ex.Message + Environment.NewLine + ex.StackTrace);
                    MessageBox.Show(ex.Message, "Error connecting to " + server,MessageBoxButtons.OK,MessageBoxIcon.Hand);
                }

            }
            catch (Exception ex)
            {
                session.Log(ex.Message);
                session.Log(ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            session["SqlConnectionOK"] = "0";
            return ActionResult.Failure;
        }

        /// <summary>
        /// The result comes from three stages in order: reading admin membership from the account's
        /// Windows identity, optionally adding it to Administrators, and under WindowsAuth granting
        /// database access. If the identity cannot be built and the user answers Yes, Success is
        /// returned at once, which skips the database step and leaves ValSvcAccount_Prop unset.
        /// </summary>
        private static ActionResult CheckServiceAccount(string user, string domain, Session session)
        {

            var IsInLocalGroup = false;

            try
            {
                // Check if the service account is already an Administrator
                using (var winId = new WindowsIdentity(user))
                {
                    session.Log("Checking if the {0} account is in the Local Admin group.", user);

                    // Membership is read from the groups in the account's token, matched by the
                    // group name "Administrators".
                    IsInLocalGroup = new WindowsPrincipal(winId).IsInRole("Administrators");
                }
            }
            catch (Exception ex)
            {
                session.Log("Error checking service account: " + ex.Message, ex);

                if (DialogResult.Yes == MessageBox.Show(ex.Message + Environment.NewLine
                     + "Username: " + user + Environment.NewLine
                     + "Domain: " + domain + Environment.NewLine
                     + "Continue anyway?", "Error checking service account", MessageBoxButtons.YesNo))
                {
                    return ActionResult.Success;
                }
                return ActionResult.Failure;
            }

            // Declining the offer returns Failure without writing ValSvcAccount_Prop. Accepting
            // makes the outcome of SetLocalAdmin the new membership flag.
            if (!IsInLocalGroup)
            {
                if (DialogResult.Yes == MessageBox.Show($"The {user} account is not a member of the local Administrators group.  Would you like to add the account now?", "Local Admin Group", MessageBoxButtons.YesNo))
                {
                    IsInLocalGroup = SetLocalAdmin("Administrators", domain, user, session);
                }
                else
                {
                    return ActionResult.Failure;
                }
            }
            else
            {
                session.Log("The {0} account is in the Local Admin group.", user);
            }

            // The database step runs only under WindowsAuth and only once admin membership is
            // confirmed; its result then replaces the flag, so a failed grant turns the final
            // answer to FALSE.
            if ("WindowsAuth" == session["RBGAuthent_PROP"])
            {
                if (IsInLocalGroup)
                {
                    IsInLocalGroup = Database.SetDBAccess(session);
                }
            }
            session["ValSvcAccount_Prop"] = IsInLocalGroup ? "TRUE" : "FALSE";

            if (IsInLocalGroup)
            {
                return ActionResult.Success;
            }
            return ActionResult.Failure;
        }

        /// <summary>
        /// Finds the local group by name in the machine context and adds the user, resolved by SAM
        /// account name in the given domain, then saves the group. Returns false when the group is
        /// missing or when any step throws, including creating the domain context.
        /// </summary>
        private static bool SetLocalAdmin(string localGroup, string domain, string user, Session session)
        {
            session.Log("Adding the {0} account to local Administrators group.", user);
            try
            {
                using (var context = new PrincipalContext(ContextType.Machine))
                {
                    GroupPrincipal group = GroupPrincipal.FindByIdentity(context, localGroup);
                    using (var domainContext = new PrincipalContext(ContextType.Domain, domain))
                    {
                        if (null != group)
                        {
                            group.Members.Add(domainContext, IdentityType.SamAccountName, user);
                            group.Save();

                            session.Log("Added the {0} account to the local Administrators group.", user);
                        }
                        else
                        {
                            session.Log("Did not find group: " + localGroup);
                            return false;
                        }
                    };
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(string.Format("Unable to add the {0} account to the local Administrators group.", user));
                session.Log("Unable to add the {0} account to the local Administrators group.", user);
                session.Log("Exception in " + ex.TargetSite.Name, ex);
                return false;
            }
            return true;
        }

    };

    /// <summary>
    /// Builds connection strings from the SQL admin settings and runs the statements that test the
    /// server or grant the service account database access.
    /// </summary>
    public static class Database
    {

        /// <summary>
        /// Builds a connection to the configured catalog and resolves the service account's
        /// DOMAIN\name login. It then runs three batches, each on its own connection: create the
        /// database user, add db_datareader, add db_datawriter. Each batch checks first whether its
        /// change already exists, so a rerun does not fail on objects already created. The first
        /// failed batch stops the sequence.
        /// </summary>
        public static bool SetDBAccess(Session session)
        {
            var ds   = session["SQL_SERVER_PROP"];
            var ic   = session["SQL_INITAL_CAT_PROP"];
            var user = session["SQL_ADMIN_USER_PROP"];
            var pw   = session["SQL_ADMIN_PW_PROP"];
            var isWin = ("WindowsAuth" == session["SQL_ADMIN_AUTHTYPE"]);

            // The same connection settings are reused for all three batches; RunSQL opens and
            // closes a new connection for each.
            var sqlConn = GetSQLConnString(ds, ic, user, pw, isWin);

            session.Log("Inital Catalogue: {0}", ic);



            var svcUser = session["SERVICE_USER_PROP"];
            session.Log("Service Username: {0}", svcUser);
            string svcUserName;
            using (var contextDomain = new PrincipalContext(ContextType.Domain, session["SERVICE_DOMAIN_PROP"]))
            {
                var userprincipal = UserPrincipal.FindByIdentity(contextDomain, IdentityType.SamAccountName, svcUser);
                // Reads the domain partitions with the service account's own name and password. An
                // account not found there, or with no user principal name, has no login name.
                svcUserName = Domain.GetDomainUsernameFromUPN(userprincipal?.UserPrincipalName ?? string.Empty, svcUser, session["SERVICE_PW_PROP"]);
                session.Log("Domain\\UserName: {0}", svcUserName);
            }
            session.Log("Domain\\UserName: {0}", svcUserName);
            // Identifiers are bracket-quoted and the name in the existence check is escaped as a
            // literal. For example, svcUser "o'neil", catalog "App" and login "CORP\o'neil" give
            // WHERE name = 'o''neil' and USE [App] CREATE USER [o'neil] FOR LOGIN [CORP\o'neil].
            string addService   = string.Format("IF NOT EXISTS (SELECT 1 FROM sys.database_principals WHERE name = '{0}') BEGIN USE {1} CREATE USER {3} FOR LOGIN {2} END", EscapeLiteral(svcUser), QuoteName(ic), QuoteName(svcUserName), QuoteName(svcUser));
            // Role membership is found by joining the role and the member through
            // sys.database_principals; sp_addrolemember runs only when no such row exists. The
            // role names are fixed constants, so only the user name is escaped.
            string dataRead     = string.Format("IF NOT EXISTS (SELECT 1 FROM sys.database_role_members AS sDRM JOIN sys.database_principals AS sDP1 ON (sDP1.principal_id = sDRM.role_principal_id) JOIN sys.database_principals AS sDP2 ON (sDP2.principal_id = sDRM.member_principal_id) WHERE sDP2.name = '{0}' AND sDP1.name = '{1}') BEGIN EXEC sp_addrolemember '{1}', '{0}' END", EscapeLiteral(svcUser), "db_datareader");
            string dataWrite    = string.Format("IF NOT EXISTS (SELECT 1 FROM sys.database_role_members AS sDRM JOIN sys.database_principals AS sDP1 ON (sDP1.principal_id = sDRM.role_principal_id) JOIN sys.database_principals AS sDP2 ON (sDP2.principal_id = sDRM.member_principal_id) WHERE sDP2.name = '{0}' AND sDP1.name = '{1}') BEGIN EXEC sp_addrolemember '{1}', '{0}' END", EscapeLiteral(svcUser), "db_datawriter");

            // An empty svcUserName short-circuits the condition, so no SQL runs and control goes
            // straight to the OK/Cancel prompt.
            session.Log("Adding the service account to the database.");
            // Create the login for the databse
            if (svcUserName.Length > 0 && RunSQL(addService, sqlConn, session))
            {
                session.Log("Service account added to the database.");
                session.Log("Adding the db_datareader fixed-database role for the service account.");
                // Add role for read acces to the sql database
                if (RunSQL(dataRead, sqlConn, session))
                {
                    session.Log("Service account assigned the db_datareader fixed-database role.");
                    session.Log("Assigning the db_datawriter fixed-database role for the service account.");
                    // Add role for write access to the sql database
                    if (RunSQL(dataWrite, sqlConn, session))
                    {
                        session.Log("Service account assigned the db_datawriter fixed-database role.");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("Unable to add the db_datawriter role to the account for the database.");
                        session.Log("Unable to add the db_datawriter role to the account for the database.");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Unable to add the db_datareader role to the account for the database.");
                    session.Log("Unable to add the db_datareader role to the account for the database.");
                    return false;
                }
            }
            // Only a failed create-user step, or a service account with no login name, offers
            // OK/Cancel. Choosing OK returns true, so the install carries on without database access.
            var result = MessageBox.Show("Unable to add the service account to the database.", "Unable to add the service account to the database.", MessageBoxButtons.OKCancel);
            session.Log("Unable to the service account to the database.");
            return (DialogResult.OK == result);
        }

        /// <summary>
        /// Wraps a name as a T-SQL bracketed identifier, doubling every closing bracket so it
        /// cannot end the quote early. For example "a]b" becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal, so "o'neil" becomes
        /// "o''neil"; null becomes an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// With SQL authentication the admin name and password go into the string. With Windows
        /// authentication they are ignored and the connection uses the identity of the running
        /// installer process.
        /// </summary>
        private static SqlConnectionStringBuilder GetSQLConnString(string ds, string ic, string user, string pw, bool isWinAuth)
        {
            SqlConnectionStringBuilder sqlConn = new SqlConnectionStringBuilder
            {
                DataSource = ds,
                InitialCatalog = ic
            };

            if (!isWinAuth)
            {
                sqlConn.UserID = user;
                sqlConn.Password = pw;
            }
            else
            {
                sqlConn.IntegratedSecurity = true;
            }
            return sqlConn;
        }

        /// <summary>
        /// Every exception, from opening the connection or from running the batch, is shown, logged
        /// and turned into false, so callers only see a success flag.
        /// </summary>
        private static bool RunSQL(string sql, SqlConnectionStringBuilder sqlConn, Session session)
        {
            try
            {
                using (var conn = new SqlConnection(sqlConn.ToString()))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand(sql, conn))
                    {
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                session.Log("Exception in " + ex.TargetSite.Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Always connects to master rather than the configured catalog, so only the server and the
        /// admin credentials are tested. Exceptions are not caught here and reach TestSQL's
        /// handler.
        /// </summary>
        public static bool TestSQLConnection(Session session)
        {
            var ds = session["SQL_SERVER_PROP"];
            var ic = "master";
            var user = session["SQL_ADMIN_USER_PROP"];
            var pw = session["SQL_ADMIN_PW_PROP"];
            var isWin = ("WindowsAuth" == session["SQL_ADMIN_AUTHTYPE"]);
            session.Log("Testing SQL connection");
            session.Log("Server: {0}", ds);
            session.Log("User: {0}", user);

            var conn = GetSQLConnString(ds, ic, user, pw, isWin);

            using (SqlConnection connection = new SqlConnection(conn.ToString()))
            {
                SqlCommand comm = new SqlCommand("SELECT 1", connection);

                connection.Open();
                // SELECT 1 yields an int, so the cast holds whenever a row comes back.
                int isSuccess = (int)comm.ExecuteScalar();
                if(1 == isSuccess)
                { 
                    return true;
                }
            }
            return false;
        }

    }

    public static class Domain
    {
        public static ActionResult ValidateAccount(string domain, string user, string password, Session session)
        {
            string connectionPrefix = ((domain.StartsWith("GC://") || domain.StartsWith("LDAP://")) ? domain : "LDAP://" + domain);
            session.Log("Path: {0}", connectionPrefix);

            using (var directoryEntry = GetDirectoryObject(connectionPrefix, user, password))
            {
                try
                {
                    // DirectoryEntry does not contact the server when constructed; reading
                    // NativeObject forces the bind, so bad credentials or an unreachable server
                    // throw here.
                    var forceConnectionByUsingTheNativeObjectProperty = directoryEntry.NativeObject;
                    session.Log("Successfully connected to AD at {0}, using credentials: username={1}", connectionPrefix, user);
                    return ActionResult.Success;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to connect: " + ex.Message);
                    
                    session.Log("Unable to connect to AD at {0}, using credentials: username={1}", connectionPrefix, user);
                    session.Log("Exception in " + ex.TargetSite.Name, ex.Message);
                }
            };
            return ActionResult.Failure;
        }

        /// <summary>
        /// Secure authentication makes the bind negotiate Windows authentication instead of sending
        /// a simple bind.
        /// </summary>
        private static DirectoryEntry GetDirectoryObject(string path, string user, string password)
        {
            return new DirectoryEntry(path, user, password, AuthenticationTypes.Secure);
        }

        /// <summary>
        /// Reads defaultNamingContext from rootDSE and then scans the children of the partitions
        /// container for the entry whose nCName matches it, returning that entry's NetBIOSName.
        /// Returns an empty string when nothing matches. Exceptions from these directory reads are
        /// not caught here.
        /// </summary>
        private static string GetNetBIOSName(string domainName, string user, string pw)
        {
            string rootPath = "LDAP://" + domainName + "/rootDSE";
            using DirectoryEntry entry = GetDirectoryObject(rootPath, user, pw);
            string defaultNamingContext = (string)entry.Properties["defaultNamingContext"][0];
            if (!string.IsNullOrEmpty(defaultNamingContext))
            {
                string partitionsPath = "LDAP://" + domainName + "/CN=Partitions, CN=Configuration,"
                    + defaultNamingContext;
                using DirectoryEntry partitions = GetDirectoryObject(partitionsPath, user, pw);
                foreach (DirectoryEntry partition in partitions.Children)
                {
                    // Each enumerated child is disposed when its iteration ends, including the
                    // match, after its name has been read.
                    using (partition)
                    {
                        if ((string)partition.Properties["nCName"][0] == defaultNamingContext)
                        {
                            return (string)partition.Properties["NetBIOSName"][0];
                        }
                    }
                }
            }
            return string.Empty;
        }

        public static string GetDomainUsernameFromUPN(string userPrincipal, string user, string pw)
        {
            if (userPrincipal.Contains("@"))
            {
                var principalParts = userPrincipal.Split(new char[] { '@' });
                userPrincipal = principalParts[0];
                return GetNetBIOSName(principalParts[1], user, pw) + "\\" + userPrincipal;
            }
            return userPrincipal; // UPN not found
        }
    }
}
