/*
 * Reads an existing settings.xml from the install directory during setup, copies its appSettings
 * entries into Windows Installer properties, and writes three password entries back to the file in
 * decoded form. GetSettingsInfo drives the flow: ReadAppSettings builds a StringDictionary from
 * the add elements, PopulateInstallerWithAppSettings sets Mode from pwdMode and fills the
 * properties, and FixupPasswords reloads and saves the file. DecryptPW reads the shared static
 * Mode, so PopulateInstallerWithAppSettings must run before any password is decoded, including
 * those in FixupPasswords.
 */
using Chime.Utils;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SettingsImporter
{
    public class CustomActions
    {
        /// <summary>
        /// Held statically so the Log helpers can reach the installer log; until GetSettingsInfo
        /// assigns it, the null-conditional calls make logging silent.
        /// </summary>
        private static Session _session;

        private enum EncryptionMode
        {
            Base64 = 0,
            AES = 1
        }

        /// <summary>
        /// Read by DecryptPW and set only in PopulateInstallerWithAppSettings; before that it is
        /// Base64, the enum's zero value.
        /// </summary>
        private static EncryptionMode Mode { get; set; }

        /// <summary>
        /// Each access builds a new instance.
        /// </summary>
        private static SimplerAES SimplerAES => new SimplerAES();

        private static void Log(string msg)
        {
            _session?.Log(msg);
        }

        private static void Log(string format, params object[] args)
        {
            _session?.Log(format, args);
        }

        [CustomAction]
        public static ActionResult GetSettingsInfo(Session session)
        {
            _session = session;
            Log("Begin GetSettingsInfo");

            // If the file is absent, no properties are set and the action still reports success.
            var settingsFile = Path.Combine(session["APPDIR"], "settings.xml");
            if (File.Exists(settingsFile))
            {
                var appSettings = ReadAppSettings(XDocument.Load(settingsFile));
                PopulateInstallerWithAppSettings(appSettings, new SessionUnion(session));

                // Runs after PopulateInstallerWithAppSettings so that DecryptPW uses the Mode that
                // call chose.
                FixupPasswords(appSettings, settingsFile);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Key attributes are lowercased before comparison, and the StringDictionary lookup ignores
        /// case, so keys match in any casing. Only the first add element for each key is rewritten.
        /// A value that fails to decode is written back as an empty string. The file is saved even
        /// when no entry changed; an exception before Save leaves it untouched.
        /// </summary>
        private static void FixupPasswords(StringDictionary settings, string config)
        {
            try
            {
                var doc = XDocument.Load(config);
                var appSettings = doc.Descendants("appSettings").FirstOrDefault();
                if (appSettings != null)
                {
                    var smtppw = appSettings.Descendants("add")
                            .FirstOrDefault(e => e.Attribute("key")?.Value.ToLowerInvariant() == "smtppassword")
                            ?.Attribute("value");

                    if (smtppw != null)
                        smtppw.Value = DecryptPW(settings["smtppassword"]);

                    var wcSeekerPw = appSettings.Descendants("add")
                            .FirstOrDefault(e => e.Attribute("key")?.Value.ToLowerInvariant() == "wc_seekerpw")
                            ?.Attribute("value");

                    if (wcSeekerPw != null)
                        wcSeekerPw.Value = DecryptPW(settings["wc_seekerpw"]);

                    var o365WcSeekerPw = appSettings.Descendants("add")
                            .FirstOrDefault(e => e.Attribute("key")?.Value.ToLowerInvariant() == "o365wc_seekerpw")
                            ?.Attribute("value");

                    if (o365WcSeekerPw != null)
                        o365WcSeekerPw.Value = DecryptPW(settings["o365wc_seekerpw"]);

                }
                doc.Save(config);
            }
            catch (Exception ex)
            {
                Log($"Exception fixing up smtp password in {ex.TargetSite.Name}", ex);
            }
        }

        public static void PopulateInstallerWithAppSettings(StringDictionary appSettings, SessionUnion session)
        {
            // Only the exact string "1" selects AES; a missing key yields null and therefore
            // Base64.
            Mode = appSettings["pwdMode"] == "1" ? EncryptionMode.AES : EncryptionMode.Base64;

            Log("Getting AD Info");
            session["AD_SERVER_PROP"] = appSettings["adpath"];
            session["AD_USER_PROP"] = appSettings["aduser"];
            session["AD_PW_PROP"] = DecryptPW(appSettings["adpassword"]);

            Log("Getting SQL Info");
            // With no connection string, an empty builder is returned, giving an empty server, the
            // catalog "Chime", SQLAuth and an empty user.
            var sqlConn = SQLConn(appSettings["connectionstring"]);
            session["SQL_SERVER_PROP"] = sqlConn.DataSource;
            session["SQL_INITAL_CAT_PROP"] = string.IsNullOrEmpty(sqlConn.InitialCatalog) ? "Chime" : sqlConn.InitialCatalog;
            session["RBGAuthent_PROP"] = sqlConn.IntegratedSecurity ? "WindowsAuth" : "SQLAuth";
            session["CHIME_SQL_USER_PROP"] = sqlConn.IntegratedSecurity ? string.Empty : sqlConn.UserID;
            // The password inside the connection string is decoded with the same Mode as the other
            // passwords.
            session["CHIME_SQL_PW_PROP"] = sqlConn.IntegratedSecurity ? string.Empty : DecryptPW(sqlConn.Password);
            if (!sqlConn.IntegratedSecurity)
                session["SQL_ADMIN_USER_PROP"] = sqlConn.UserID;

            Log("Getting Service Info");
            session["SERVICE_DOMAIN_PROP"] = appSettings["servicedomain"];
            session["SERVICE_USER_PROP"] = appSettings["serviceuser"];
            session["AUTH_SCHEME_PROP"] = appSettings["authscheme"];

            Log("Getting Engine ID");
            session["ENGINE_ID_PROP"] = appSettings["engineid"];

            Log("Getting Unique ID");
            session["UNIQUE_ID_PROP"] = appSettings["uniqueid"];

            Log("Getting On Prem web client");
            session["WC_ONPREM_URI_PROP"] = appSettings["wc_seekeruri"];
            session["WC_ONPREM_USER_PROP"] = appSettings["wc_seekerusername"];
            session["WC_ONPREM_PW_PROP"] = DecryptPW(appSettings["wc_seekerpw"]);
            session["WC_ONPREM_DOMAIN_PROP"] = appSettings["wc_seekerdomain"];
            session["WC_ONPREM_SERVER_PROP"] = appSettings["wc_serverurl"];

            Log("Getting Office 365 web client");
            session["WC_O365_URI_PROP"] = appSettings["o365wc_seekeruri"];
            session["WC_O365_USER_PROP"] = appSettings["o365wc_seekerusername"];
            session["WC_O365_PW_PROP"] = DecryptPW(appSettings["o365wc_seekerpw"]);
            session["WC_O365_DOMAIN_PROP"] = appSettings["o365wc_seekerdomain"];
            session["WC_O365_API_PROP"] = appSettings["skype_clientid"];

            // Both a missing key and an empty value fall back to the default server.
            if (string.IsNullOrEmpty(appSettings["o365wc_serverurl"]))
                session["WC_O365_SERVER_PROP"] = "sipdir.online.lync.com:443"; // default is this
            else
                session["WC_O365_SERVER_PROP"] = appSettings["o365wc_serverurl"];

            Log("Getting Azure AD Settings");
            session["AZURE_INSTALL_PROP"] = string.IsNullOrEmpty(appSettings["azureinstall"]) ? "false" : appSettings["azureinstall"];
            session["AZURE_DOMAIN_PROP"] = appSettings["azuredomain"];
            session["AZURE_AD_TENANT_PROP"] = appSettings["azuread_tenantname"];
            session["AZURE_AD_TENANT_ID_PROP"] = appSettings["azuread_tenantid"];
            session["AZURE_AD_CLIENT_ID_PROP"] = appSettings["azuread_clientid"];
            session["AZURE_AD_CLIENT_SECRET_KEY_PROP"] = appSettings["azuread_clientsecret"];

            // The null-coalescing operator covers only a missing key; an empty value is passed
            // through as empty.
            session["ADV_DB_OPT_PROP"] = appSettings["adv_db_opt"] ?? "false";

            session["HIGH_AVAIL_PROP"] = appSettings["high_availability"] ?? string.Empty;
            Log("HA settings: {0}", appSettings["high_availability"]);
            Log("HA system: {0}", session["HIGH_AVAIL_PROP"]);
        }

        /// <summary>
        /// If a key appears more than once, the later value replaces the earlier one, and keys are
        /// matched without regard to case. Elements without a key are skipped, and a missing value
        /// is stored as null. Any parsing error is logged and ends the process with exit code -1.
        /// </summary>
        private static StringDictionary ReadAppSettings(XDocument doc)
        {
            var nameValues = new StringDictionary();

            try
            {
                var appSettings = doc.Descendants("appSettings").FirstOrDefault();
                if (appSettings != null)
                {
                    foreach (var element in appSettings.Descendants("add"))
                    {
                        var key = element.Attribute("key")?.Value;
                        var value = element.Attribute("value")?.Value;

                        if (key != null)
                            nameValues[key] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                Log("ReadAppSettings: " + ex.Message);
                Environment.Exit(-1);
            }

            return nameValues;
        }

        /// <summary>
        /// Every failure, including a null input or invalid Base64 text, is caught and returned as
        /// an empty string. As a result, callers never receive an exception from a bad or missing
        /// password.
        /// </summary>
        private static string DecryptPW(string password)
        {
            try
            {
                if (Mode == EncryptionMode.AES)
                    return SimplerAES.TryDecrypt(password);

                // try b64 decode
                byte[] binaryPassword = Convert.FromBase64String(password);
                return Encoding.UTF8.GetString(binaryPassword);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static SqlConnectionStringBuilder SQLConn(string connString)
        {
            // An empty builder avoids the exception that parsing an empty string would raise.
            return !string.IsNullOrEmpty(connString) ? new SqlConnectionStringBuilder(connString) : new SqlConnectionStringBuilder();
        }
    }
}
