/*
 * Runs the database custom actions against a local process that accepts SQL client connections and
 * prints each statement it receives. SqlServerFixture is shared by every test in SqlTests: it
 * reserves a free loopback port, starts SqlServerStandIn.exe under mono with an admin login and
 * password, and collects its stdout lines on a background thread. WaitForLines lets a test block
 * until an expected statement appears. Each SqlTests instance copies a directory.xml sample found
 * next to the PrincipalContext assembly, adds one account with awkward characters and points
 * DIRECTORY_STANDIN_FILE at the copy for the length of the test. A test that expects a message box
 * arms Dialogs.Click with the button to press, then checks its result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AccountActions;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

/// <summary>Runs the SQL Server stand-in on a free port of this machine, collecting what it prints.</summary>
public class SqlServerFixture : IDisposable
{
    public readonly string Server;
    public readonly List<string> Received = new List<string>();
    readonly Process _process;

    public SqlServerFixture()
    {
        // Binding port 0 lets the OS choose a free port; the listener is stopped at once so the
        // child process can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // "host,port" is the SQL client form for a non-default port.
        Server = "127.0.0.1," + port;
        var exe = Path.Combine(Path.GetDirectoryName(typeof(SqlServerFixture).Assembly.Location), "SqlServerStandIn.exe");
        // The arguments are the admin login, its password and the port; Properties("Adm1n!")
        // passes the same password, so the login succeeds.
        _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" sa Adm1n! {port}") { RedirectStandardOutput = true, UseShellExecute = false });
        // Lines arrive on another thread. Adding them under the lock and pulsing wakes any caller
        // waiting in WaitForLines. A null Data marks the end of output and is skipped.
        _process.OutputDataReceived += (o, e) => { lock (Received) if (e.Data != null) { Received.Add(e.Data); Monitor.PulseAll(Received); } };
        _process.BeginOutputReadLine();
        // The constructor returns only once the process reports that it is listening, or after
        // about 10 s.
        WaitForLines(line => line.StartsWith("Listening"));
    }

    /// <summary>What the stand-in has printed, once a line matches (or after about 10 s): it prints on another thread.</summary>
    public string[] WaitForLines(Func<string, bool> matches)
    {
        var waited = Stopwatch.StartNew();
        lock (Received)
        {
            // Waiting at most 500 ms at a time rechecks the clock, so the 10 s limit holds even if
            // no line arrives. On timeout the method returns whatever has arrived, and the
            // caller's assertion fails.
            while (!Received.Any(matches) && waited.ElapsedMilliseconds < 10000)
                Monitor.Wait(Received, 500);
            return Received.ToArray();
        }
    }

    public void Dispose() => _process.Kill();
}

public class SqlTests : IClassFixture<SqlServerFixture>, IDisposable
{
    readonly SqlServerFixture _sql;
    /// <summary>
    /// GetTempFileName creates an empty file and returns its path; the constructor then overwrites
    /// it.
    /// </summary>
    readonly string _directory = Path.GetTempFileName();

    public SqlTests(SqlServerFixture sql)
    {
        _sql = sql;
        var sample = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "directory.xml"));
        // The added account's name holds an apostrophe and a closing bracket, which the quoting
        // test needs.
        File.WriteAllText(_directory, sample.Replace("</domain>", "<account name=\"o'neil]x\" password='P1' upn=\"o'neil]x@corp.example.local\" /></domain>"));
        // The variable is process-wide, so it is set for each test and cleared in Dispose.
        Environment.SetEnvironmentVariable("DIRECTORY_STANDIN_FILE", _directory);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DIRECTORY_STANDIN_FILE", null);
        File.Delete(_directory);
    }

    /// <summary>
    /// more must hold name and value pairs in order; later pairs override the defaults.
    /// </summary>
    Dictionary<string, string> Properties(string adminPassword, params string[] more)
    {
        var props = new Dictionary<string, string> { ["SQL_SERVER_PROP"] = _sql.Server, ["SQL_ADMIN_USER_PROP"] = "sa",
            ["SQL_ADMIN_PW_PROP"] = adminPassword, ["SQL_ADMIN_AUTHTYPE"] = "SQLAuth", ["SQL_INITAL_CAT_PROP"] = "Alerts" };
        for (var i = 0; i < more.Length; i += 2)
            props[more[i]] = more[i + 1];
        return props;
    }

    [Fact]
    public void TestSQL_GoodLogin_ConnectionOK()
    {
        var props = Properties("Adm1n!");
        Assert.Equal(ActionResult.Success, CustomAction.TestSQL(new Session(props)));
        Assert.Equal("1", props["SqlConnectionOK"]);
        // Besides the result, the test checks that the probe statement actually reached the
        // server.
        Assert.Contains("SELECT 1", _sql.WaitForLines(line => line == "SELECT 1"));
    }

    [Fact]
    public void TestSQL_WrongPassword_NotOKAfterTheMessage()
    {
        var props = Properties("wrong");
        // Armed before the action runs, so the error box the action shows gets OK pressed; Result
        // tells whether a dialog was answered.
        var answered = Dialogs.Click("OK");
        Assert.Equal(ActionResult.Failure, CustomAction.TestSQL(new Session(props)));
        Assert.True(answered.Result);
        Assert.Equal("0", props["SqlConnectionOK"]);
    }

    [Fact]
    public void ValidateServiceAccount_WindowsAuth_GrantsDatabaseAccess()
    {
        var props = Properties("Adm1n!", "SERVICE_DOMAIN_PROP", "CORP", "SERVICE_USER_PROP", "svc_alerts", "SERVICE_PW_PROP", "SvcPass1!",
            "AUTH_SCHEME_PROP", "Negotiate", "RBGAuthent_PROP", "WindowsAuth");
        Assert.Equal(ActionResult.Success, CustomAction.ValidateServiceAccount(new Session(props)));
        Assert.Equal("TRUE", props["ValSvcAccount_Prop"]);
        // Waits for the last grant to appear, then checks all three statements in the captured
        // lines.
        var lines = _sql.WaitForLines(l => l.Contains("'db_datawriter', 'svc_alerts'"));
        Assert.Contains(lines, l => l.Contains("USE [Alerts] CREATE USER [svc_alerts] FOR LOGIN [CORP\\svc_alerts]"));
        Assert.Contains(lines, l => l.Contains("EXEC sp_addrolemember 'db_datareader', 'svc_alerts'"));
        Assert.Contains(lines, l => l.Contains("EXEC sp_addrolemember 'db_datawriter', 'svc_alerts'"));
    }

    [Fact]
    public void SetDBAccess_QuotesNames()
    {
        var props = Properties("Adm1n!", "SERVICE_DOMAIN_PROP", "CORP", "SERVICE_USER_PROP", "o'neil]x", "SERVICE_PW_PROP", "P1");
        props["SQL_INITAL_CAT_PROP"] = "Al]erts";
        Assert.True(Database.SetDBAccess(new Session(props)));
        // Expected quoting: inside a string literal the apostrophe is doubled, inside square
        // brackets a closing bracket is doubled, and the domain prefix sits inside the login's
        // brackets.
        var created = "WHERE name = 'o''neil]x') BEGIN USE [Al]]erts] CREATE USER [o'neil]]x] FOR LOGIN [CORP\\o'neil]]x]";
        Assert.Contains(_sql.WaitForLines(l => l.Contains(created)), l => l.Contains(created));
    }

    [Fact]
    public void SetDBAccess_AccountNotInTheDomain_OffersToGoOnWithoutDatabaseAccess()
    {
        // localsvc is not among the directory file's accounts, so the action asks whether to
        // continue; pressing Cancel makes SetDBAccess return false.
        var props = Properties("Adm1n!", "SERVICE_DOMAIN_PROP", "CORP", "SERVICE_USER_PROP", "localsvc", "SERVICE_PW_PROP", "LocalPass1!");
        var cancelled = Dialogs.Click("Cancel");
        Assert.False(Database.SetDBAccess(new Session(props)));
        Assert.True(cancelled.Result);
    }
}
