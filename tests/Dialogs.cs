using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Answers the next message box under Xvfb as a person would: clicks its button with xdotool.
/// The task's result tells whether a box with that button was shown.
/// </summary>
static class Dialogs
{
    public static Task<bool> Click(string button) => Task.Run(() =>
    {
        for (var i = 0; i < 150; i++)
        {
            var window = Xdotool($"search --onlyvisible --name ^{button}$").Split('\n')[0];
            if (window != "")
            {
                Xdotool($"mousemove --window {window} 5 5 click 1");
                return true;
            }
            Thread.Sleep(200);
        }
        return false;
    });

    static string Xdotool(string args)
    {
        var process = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true, UseShellExecute = false });
        var output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }
}
