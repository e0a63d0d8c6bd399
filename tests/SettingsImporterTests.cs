/*
 * Checks the installer custom actions that read an appSettings XML file into installer properties.
 * Import writes the given pairs as add elements into settings.xml in a fresh temporary folder,
 * points APPDIR at that folder and runs GetSettingsInfo on a Session backed by a plain dictionary.
 * It then reads the file back, so a test can check both the properties that were set and any
 * password values rewritten in the file. The PopulateInstallerWithAppSettings tests skip the file
 * and pass a StringDictionary through SessionUnion. Test parallelization is off for the whole
 * assembly, so tests in every class here run one at a time.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using SettingsImporter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsImporterTests
{
    // Encrypted once under SimplerAES's key and IV: "Smtp-Secret1" and "Seeker#Pw".
    const string AesSmtp = "d84HpC9MINnbgYcVQ8fNGQ==", AesSeeker = "AJw7IqMwOIZTxOEhU9G7Bw==";

    /// <summary>
    /// Returns the dictionary the Session wrote into, the action's result and the file's final
    /// contents. The read-back uses StringDictionary, which stores keys in lower case, so a key
    /// written as SmtpPassword is looked up as smtppassword.
    /// </summary>
    static (Dictionary<string, string> props, ActionResult result, StringDictionary file) Import(params (string key, string value)[] settings)
    {
        // GetRandomFileName gives each call its own folder, so one test never reads another's
        // settings.xml.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        var path = Path.Combine(dir, "settings.xml");
        new XDocument(new XElement("configuration", new XElement("appSettings",
            settings.Select(s => new XElement("add", new XAttribute("key", s.key), new XAttribute("value", s.value)))))).Save(path);
        // The action is given only APPDIR and finds settings.xml under it.
        var props = new Dictionary<string, string> { ["APPDIR"] = dir };
        var result = CustomActions.GetSettingsInfo(new Session(props));
        var file = new StringDictionary();
        // Reading the file after the action shows whether the action rewrote any values in place.
        foreach (var e in XDocument.Load(path).Descendants("add"))
            file[e.Attribute("key").Value] = e.Attribute("value").Value;
        return (props, result, file);
    }

    [Fact]
    public void GetSettingsInfo_Base64_FillsPropertiesAndRewritesPasswords()
    {
        // No pwdMode key is given, so the passwords are in Base64 form and the assertions expect
        // each one decoded. The connection string names a catalog and uses a SQL login.
        var (props, result, file) = Import(("adpath", "LDAP://corp.local"), ("adpassword", "QURQYXNz"),
            ("connectionstring", "Data Source=db1;Initial Catalog=Alerts;User ID=sa;Password=c3FscHc="),
            ("serviceuser", "svc"), ("engineid", "E1"), ("wc_seekerpw", "d2Nwdw=="), ("SmtpPassword", "c210cA=="),
            ("o365wc_seekerpw", "bzM2NQ=="), ("o365wc_serverurl", "sip.example:443"), ("high_availability", "AG"));

        Assert.Equal(ActionResult.Success, result);
        Assert.Equal("LDAP://corp.local", props["AD_SERVER_PROP"]);
        Assert.Equal("ADPass", props["AD_PW_PROP"]);
        Assert.Equal("db1", props["SQL_SERVER_PROP"]);
        Assert.Equal("Alerts", props["SQL_INITAL_CAT_PROP"]);
        // A User ID without Integrated Security gives SQLAuth, and that user fills both the chime
        // SQL user and the admin user.
        Assert.Equal("SQLAuth", props["RBGAuthent_PROP"]);
        Assert.Equal("sa", props["CHIME_SQL_USER_PROP"]);
        Assert.Equal("sqlpw", props["CHIME_SQL_PW_PROP"]);
        Assert.Equal("sa", props["SQL_ADMIN_USER_PROP"]);
        Assert.Equal("svc", props["SERVICE_USER_PROP"]);
        Assert.Equal("E1", props["ENGINE_ID_PROP"]);
        Assert.Equal("wcpw", props["WC_ONPREM_PW_PROP"]);
        Assert.Equal("o365", props["WC_O365_PW_PROP"]);
        Assert.Equal("sip.example:443", props["WC_O365_SERVER_PROP"]);
        // No azureinstall key was given, so the property falls back to false.
        Assert.Equal("false", props["AZURE_INSTALL_PROP"]);
        Assert.Equal("AG", props["HIGH_AVAIL_PROP"]);
        // The file itself is rewritten: the smtp, on-premises and o365 passwords now hold their
        // decoded values, while adpassword stays as it was written.
        Assert.Equal("smtp", file["smtppassword"]);
        Assert.Equal("wcpw", file["wc_seekerpw"]);
        Assert.Equal("o365", file["o365wc_seekerpw"]);
        Assert.Equal("QURQYXNz", file["adpassword"]);
    }

    [Fact]
    public void GetSettingsInfo_AesMode_DecryptsAndEmptiesWhatCannotBeDecrypted()
    {
        // pwdMode 1 switches decoding to AES. The o365 value is valid Base64 but not AES output,
        // and adpassword is not Base64 at all, so both take a failure path.
        var (props, _, file) = Import(("pwdMode", "1"), ("smtppassword", AesSmtp), ("wc_seekerpw", AesSeeker),
            ("o365wc_seekerpw", "bm90IGFlcw=="), ("adpassword", "not base64!"));

        Assert.Equal("Smtp-Secret1", file["smtppassword"]);
        Assert.Equal("Seeker#Pw", file["wc_seekerpw"]);
        Assert.Equal("Seeker#Pw", props["WC_ONPREM_PW_PROP"]);
        // A value that cannot be decrypted is written back to the file as an empty string.
        Assert.Equal("", file["o365wc_seekerpw"]);
        // For adpassword the same failure leaves AD_PW_PROP unset, unlike the empty value written
        // for the file entry.
        Assert.False(props.ContainsKey("AD_PW_PROP"));
    }

    [Fact]
    public void GetSettingsInfo_NoSettingsFile_SucceedsAndSetsNothing()
    {
        // The folder name is random and the folder is never created, so no settings file exists.
        var props = new Dictionary<string, string> { ["APPDIR"] = Path.GetTempPath() + Path.GetRandomFileName() };
        Assert.Equal(ActionResult.Success, CustomActions.GetSettingsInfo(new Session(props)));
        // Only APPDIR remains: a missing file is not an error and sets no property.
        Assert.Single(props);
    }

    [Fact]
    public void PopulateInstallerWithAppSettings_IntoStringDictionary()
    {
        var target = new StringDictionary();
        // adv_db_opt is present but empty and comes through as empty. high_availability is absent,
        // yet HIGH_AVAIL_PROP still ends up empty.
        var settings = new StringDictionary { { "adpath", "LDAP://corp.local" }, { "serviceuser", "svc" }, { "adv_db_opt", "" },
            { "connectionstring", "Data Source=db1;User ID=sa;Password=c3FscHc=" }, { "azureinstall", "true" } };

        // SessionUnion lets the same population code write into a StringDictionary instead of a
        // Session.
        CustomActions.PopulateInstallerWithAppSettings(settings, new SessionUnion(target));

        Assert.Equal("LDAP://corp.local", target["AD_SERVER_PROP"]);
        Assert.Equal("svc", target["SERVICE_USER_PROP"]);
        Assert.Equal("sqlpw", target["CHIME_SQL_PW_PROP"]);
        Assert.Equal("true", target["AZURE_INSTALL_PROP"]);
        Assert.Equal("", target["ADV_DB_OPT_PROP"]);
        Assert.Equal("", target["HIGH_AVAIL_PROP"]);
    }

    [Fact]
    public void PopulateInstallerWithAppSettings_Defaults_And_WindowsAuthentication()
    {
        var target = new StringDictionary();
        // Integrated Security=True takes precedence over the User ID and Password that are also
        // present.
        var settings = new StringDictionary { { "connectionstring", "Data Source=db2;Integrated Security=True;User ID=sa;Password=c3FscHc=" } };

        CustomActions.PopulateInstallerWithAppSettings(settings, new SessionUnion(target));

        Assert.Equal("db2", target["SQL_SERVER_PROP"]);
        // A missing catalog and a missing o365 server fall back to fixed defaults. A missing
        // adv_db_opt gives false, not the empty value a blank key gives.
        Assert.Equal("Chime", target["SQL_INITAL_CAT_PROP"]);
        Assert.Equal("WindowsAuth", target["RBGAuthent_PROP"]);
        Assert.Equal("", target["CHIME_SQL_USER_PROP"]);
        Assert.Equal("", target["CHIME_SQL_PW_PROP"]);
        // Under Windows authentication the admin user is not set at all, while the chime user and
        // password are set to empty.
        Assert.False(target.ContainsKey("SQL_ADMIN_USER_PROP"));
        Assert.Equal("sipdir.online.lync.com:443", target["WC_O365_SERVER_PROP"]);
        Assert.Equal("false", target["ADV_DB_OPT_PROP"]);
    }
}
