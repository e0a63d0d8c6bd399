using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using AccountActions;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

/// <summary>
/// Runs on a copy of the directory stand-in's sample file. The service account svc_alerts must be
/// a user of this machine in its Administrators group (.ci/run creates it).
/// </summary>
public class AccountActionsTests : IDisposable
{
    readonly string _directory = Path.GetTempFileName();

    public AccountActionsTests()
    {
        // The sample sits beside the stub assembly that holds PrincipalContext, the same place
        // DirectoryData falls back to; overwrite is needed because GetTempFileName already created
        // the file.
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "directory.xml"), _directory, true);
        Environment.SetEnvironmentVariable("DIRECTORY_STANDIN_FILE", _directory);
    }

    public void Dispose()
    {
        // Clearing the variable sends DirectoryData back to its default path once the copy is
        // deleted.
        Environment.SetEnvironmentVariable("DIRECTORY_STANDIN_FILE", null);
        File.Delete(_directory);
    }

    static (Dictionary<string, string> props, ActionResult result) Run(Func<Session, ActionResult> action, params string[] properties)
    {
        var props = new Dictionary<string, string>();
        // Arguments pair up as name then value: ("A", "1", "B", "2") gives A=1 and B=2.
        for (var i = 0; i < properties.Length; i += 2)
            props[properties[i]] = properties[i + 1];
        return (props, action(new Session(props)));
    }

    /// <summary>
    /// Only the user and password vary; the domain CORP and both authentication properties stay
    /// fixed.
    /// </summary>
    static (Dictionary<string, string> props, ActionResult result) ValidateService(string password, string user = "svc_alerts") =>
        Run(CustomAction.ValidateServiceAccount, "SERVICE_DOMAIN_PROP", "CORP", "SERVICE_USER_PROP", user,
            "SERVICE_PW_PROP", password, "AUTH_SCHEME_PROP", "Negotiate", "RBGAuthent_PROP", "SQLAuth");

    [Fact]
    public void ValidateADAccount_GoodCredentials_True()
    {
        var (props, result) = Run(CustomAction.ValidateADAccount, "AD_SERVER_PROP", "corp.example.local", "AD_USER_PROP", "CORP\\installer", "AD_PW_PROP", "AdPass1!");
        Assert.Equal(ActionResult.Success, result);
        Assert.Equal("TRUE", props["ValADAccount_Prop"]);
    }

    [Fact]
    public void ValidateADAccount_BlankPassword_FailsAndSetsNothing()
    {
        var (props, result) = Run(CustomAction.ValidateADAccount, "AD_SERVER_PROP", "corp.example.local", "AD_USER_PROP", "installer", "AD_PW_PROP", " ");
        Assert.Equal(ActionResult.Failure, result);
        Assert.False(props.ContainsKey("ValADAccount_Prop"));
    }

    [Fact]
    public void ValidateADAccount_WrongPassword_FalseAfterTheMessage()
    {
        var answered = Dialogs.Click("OK");
        var (props, result) = Run(CustomAction.ValidateADAccount, "AD_SERVER_PROP", "LDAP://corp.example.local", "AD_USER_PROP", "installer@corp.example.local", "AD_PW_PROP", "wrong");
        Assert.True(answered.Result);
        Assert.Equal(ActionResult.Failure, result);
        Assert.Equal("FALSE", props["ValADAccount_Prop"]);
    }

    [Fact]
    public void ValidateServiceAccount_LocalAdministrator_True()
    {
        var (props, result) = ValidateService("SvcPass1!");
        Assert.Equal(ActionResult.Success, result);
        Assert.Equal("TRUE", props["ValSvcAccount_Prop"]);
    }

    [Fact]
    public void ValidateServiceAccount_WrongPassword_False()
    {
        var answered = Dialogs.Click("OK");
        var (props, result) = ValidateService("wrong");
        Assert.True(answered.Result);
        Assert.Equal(ActionResult.Failure, result);
        Assert.Equal("FALSE", props["ValSvcAccount_Prop"]);
    }

    [Fact]
    public void ValidateServiceAccount_DomainDown_FallsBackToLocalAccounts()
    {
        // With no domain element, DirectoryData.Domain gives null and a domain PrincipalContext
        // throws PrincipalServerDownException, leaving only the machine's svc_alerts account with
        // password Local1.
        File.WriteAllText(_directory, "<directory><machine><account name='svc_alerts' password='Local1' /></machine></directory>");
        var (props, result) = ValidateService("Local1");
        Assert.Equal(ActionResult.Success, result);
        Assert.Equal("TRUE", props["ValSvcAccount_Prop"]);
    }

    [Fact]
    public void ValidateServiceAccount_NotAdministrator_AddedOnlyWhenTheUserAgrees()
    {
        // Adds a domain account nobody with password N1 by text replacement on the closing domain
        // tag.
        File.WriteAllText(_directory, File.ReadAllText(_directory).Replace("</domain>", "<account name='nobody' password='N1' /></domain>"));
        var declined = Dialogs.Click("No");
        var (props, result) = ValidateService("N1", "nobody");
        Assert.True(declined.Result);
        Assert.Equal(ActionResult.Failure, result);
        Assert.False(props.ContainsKey("ValSvcAccount_Prop"));

        var agreed = Dialogs.Click("Yes");
        (props, result) = ValidateService("N1", "nobody");
        Assert.True(agreed.Result);
        Assert.Equal(ActionResult.Success, result);
        Assert.Equal("TRUE", props["ValSvcAccount_Prop"]);
        // PrincipalCollection.Add prefixes the domain's netbios name, CORP here, and
        // GroupPrincipal.Save wrote the document back to the temporary file read here.
        Assert.Contains("<member>CORP\\nobody</member>", File.ReadAllText(_directory));
    }

    [Fact]
    public void GetDomainUsernameFromUPN_WithAndWithoutAt()
    {
        // With an @ the result is the netbios name and the account name; without one the user name
        // comes back unchanged.
        Assert.Equal("CORP\\svc_alerts", Domain.GetDomainUsernameFromUPN("svc_alerts@corp.example.local", "svc_alerts", "SvcPass1!"));
        Assert.Equal("svc_alerts", Domain.GetDomainUsernameFromUPN("svc_alerts", "svc_alerts", "SvcPass1!"));
    }
}
