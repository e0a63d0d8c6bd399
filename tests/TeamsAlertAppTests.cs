/*
 * Drives the tray program's main window and alert window in process. Controls are found by their
 * designer names and private members are reached through reflection. Settings.Default is the
 * persisted user settings store: tests set values before building Form1, and call Reload to
 * confirm that a change was saved. Dispose disposes every form still open and clears ChimeUrl, so
 * the next test starts with an empty server address. Reconnect runs on a worker thread while the
 * test pumps the message loop, because the form marshals work to the GUI thread with Invoke.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using TeamsAlertApp;
using TeamsAlertApp.Properties;
using Xunit;

/// <summary>Runs the tray program's windows under Xvfb.</summary>
public class TeamsAlertAppTests : IDisposable
{
    /// <summary>
    /// Searches only the form's direct children, so a control nested inside a panel would come back
    /// null.
    /// </summary>
    static T Control<T>(Form form, string name) where T : Control => (T)form.Controls[name];

    static ToolStripItem StatusItem(Form form, string name) => Control<StatusStrip>(form, "statusStrip1").Items[name];

    public void Dispose()
    {
        // ToArray copies the list first, because disposing a form removes it from OpenForms.
        foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
            form.Dispose();
        Settings.Default.ChimeUrl = "";
    }

    [Fact]
    public void MainWindow_ShowsSavedSettingsVersionAndLogFolder()
    {
        Settings.Default.ChimeUrl = "https://alerts.example.local";
        Settings.Default.PlaySound = false;
        Settings.Default.StartAutomatically = false;

        var form = new Form1();

        Assert.Equal("https://alerts.example.local", Control<TextBox>(form, "txtChimeServerUrl").Text);
        Assert.False(Control<CheckBox>(form, "chkPlaySound").Checked);
        Assert.False(Control<CheckBox>(form, "chkStartAutomatically").Checked);
        Assert.Equal("1.0.0.0", StatusItem(form, "tsslVersionNumber").Text);
        // The log link shows a folder under the user profile.
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ChimeAlertsAssistant"), Control<LinkLabel>(form, "llLogs").Text);
    }

    [Fact]
    public void CheckBoxes_SaveTheirSettings_AndStartAutomaticallyFollowsTheRunKey()
    {
        var form = new Form1();
        var playSound = Control<CheckBox>(form, "chkPlaySound");
        var startAutomatically = Control<CheckBox>(form, "chkStartAutomatically");
        // Reads the current user's Run entry; the result is null when either the key or the value
        // is missing.
        Func<object> runValue = () => Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")?.GetValue("TeamsAlertApp");

        // Toggling, rather than setting a fixed value, makes CheckedChanged fire whatever state
        // was saved before.
        playSound.Checked = !playSound.Checked;
        var expected = playSound.Checked;
        // Reload rereads the persisted store, so the assertion passes only if the handler saved
        // the setting.
        Settings.Default.Reload();
        Assert.Equal(expected, Settings.Default.PlaySound);

        startAutomatically.Checked = true;
        Assert.Contains("TeamsAlertApp.exe", (string)runValue());
        Settings.Default.Reload();
        Assert.True(Settings.Default.StartAutomatically);

        startAutomatically.Checked = false;
        // Unchecking removes the Run value entirely rather than emptying it.
        Assert.Null(runValue());
        Settings.Default.Reload();
        Assert.False(Settings.Default.StartAutomatically);
    }

    [Fact]
    public void Connect_AddsHttpsAndOpensTheSignInWindow()
    {
        var form = new Form1();
        form.Show();
        Control<TextBox>(form, "txtChimeServerUrl").Text = "alerts.example.local";

        // PerformClick raises Click only on a button that is visible and enabled, which is why the
        // form is shown first.
        Control<Button>(form, "btnConnect").PerformClick();

        Assert.Equal("https://alerts.example.local", Control<TextBox>(form, "txtChimeServerUrl").Text);
        Assert.Equal("Connecting...", Control<Label>(form, "lblConnectionState").Text);
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is Login);
    }

    [Fact]
    public void MinimizeToTray_HidesAndShows_OpenShows()
    {
        var form = new Form1();
        form.Show();
        var menu = (ToolStripDropDownButton)StatusItem(form, "toolStripDropDownButton1");

        // The same menu item toggles: the first click hides the form and the second shows it
        // again.
        menu.DropDownItems["minimizeToTrayToolStripMenuItem"].PerformClick();
        Assert.False(form.Visible);
        menu.DropDownItems["minimizeToTrayToolStripMenuItem"].PerformClick();
        Assert.True(form.Visible);
        // tsmOpen is private, so reflection fetches it; clicking it shows the hidden form.
        form.Hide();
        ((ToolStripItem)typeof(Form1).GetField("tsmOpen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
        Assert.True(form.Visible);
    }

    [Fact]
    public void Reconnect_RebuildsTheConnectionOnce_WhenThatStartFails()
    {
        var form = new Form1();
        form.Show();
        // Nothing listens on loopback port 1, so every attempt to start the connection fails.
        typeof(Form1).GetField("_chimeUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, "http://127.0.0.1:1");
        form.Reconnecting = true;
        // Armed to answer the message box shown once reconnecting gives up.
        var answered = Dialogs.Click("OK");

        // The hub raises Closed off the GUI thread, which pumps the Invoke calls meanwhile; the
        // failed start raises Closed once more.
        var closed = Task.Run(() => typeof(Form1).GetMethod("Reconnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
        var watch = Stopwatch.StartNew();
        // DoEvents keeps the GUI thread handling the worker's Invoke calls; without it the worker
        // would block and the task would never finish. The 20 s cap stops a hang from stalling the
        // run.
        while (!closed.IsCompleted && watch.Elapsed < TimeSpan.FromSeconds(20))
            Application.DoEvents();

        Assert.True(closed.IsCompleted);
        Assert.True(answered.Result);
    }

    [Theory]
    [InlineData(AlertWindowSize.Small, AlertWindowPosition.UpperLeft, 600, 400)]
    [InlineData(AlertWindowSize.Medium, AlertWindowPosition.UpperRight, 800, 600)]
    [InlineData(AlertWindowSize.Large, AlertWindowPosition.LowerLeft, 900, 700)]
    [InlineData(AlertWindowSize.Medium, AlertWindowPosition.LowerRight, 800, 600)]
    public void Alert_TakesItsTitleSizeAndCorner(AlertWindowSize size, AlertWindowPosition position, int width, int height)
    {
        // Sound is turned off so that showing the alert plays nothing.
        Settings.Default.PlaySound = false;
        var alert = new BrowserAlert { AlertData = new HubAlertModel { AlertTitle = "Chat waiting", ViewUrl = new Uri("https://alerts.example.local/view/1"), WindowSize = size, WindowPosition = position } };

        alert.Show();

        // Expected corner: the left positions sit at WorkingArea.Left and the right ones at Right
        // minus the width; the upper ones sit at Top and the lower ones at Bottom minus the
        // height. For Medium LowerRight on a 1024x768 working area, that gives 224, 168.
        var area = Screen.PrimaryScreen.WorkingArea;
        Assert.Equal("Chat waiting", alert.Text);
        // Sizes map Small to 600x400, Medium to 800x600 and Large to 900x700.
        Assert.Equal(new[] { width, height }, new[] { alert.Width, alert.Height });
        Assert.Equal(position == AlertWindowPosition.UpperLeft || position == AlertWindowPosition.LowerLeft ? area.Left : area.Right - width, alert.Left);
        Assert.Equal(position == AlertWindowPosition.UpperLeft || position == AlertWindowPosition.UpperRight ? area.Top : area.Bottom - height, alert.Top);
    }
}
