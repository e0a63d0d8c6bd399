/*
 * Signs the user in to a Chime server, connects to that server's SignalR hub "AlertHub" using the
 * sign-in cookies, and opens a BrowserAlert window for each "ShowAlert" message. Clicking Connect,
 * or loading the form with a saved URL, opens a Login window. When Login raises CookiesObtained on
 * a thread-pool thread, the cookies go into the shared Cookies container and ConnectSignalR blocks
 * until the hub starts. Hub state changes update the status icon and label through Invoke, because
 * they do not arrive on the UI thread. Settings persist the URL, the sound flag and the startup
 * flag.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;

namespace TeamsAlertApp
{
	public partial class Form1 : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Server URL in use. It is set from saved settings or from the text box on each connect,
		/// and it is compared with the URL a Login window reports, so cookies for any other URL are
		/// ignored.
		/// </summary>
		private string _chimeUrl;

		/// <summary>
		/// One container for the form's lifetime. Each login adds to it, and each new HubConnection
		/// is handed the same instance, so hub requests carry the sign-in cookies.
		/// </summary>
		private CookieContainer Cookies { get; set; }
		private HubConnection HubConnection { get; set; }
		private IHubProxy AlertProxy { get; set; }
		/// <summary>
		/// This is set by the hub's Reconnecting event, cleared by its Reconnected event, and read
		/// and cleared by Reconnect.
		/// </summary>
		public bool Reconnecting { get; set; }

		/// <summary>
		/// InitializeComponent wires the CheckedChanged handlers first. Setting Checked below to a
		/// saved true value therefore runs those handlers, which register startup again and save
		/// the same setting.
		/// </summary>
		public Form1()
		{
			InitializeComponent();

			LogSystemInfo();

			Cookies = new CookieContainer();

			// Get the ChimeUrl from settings
			var savedUrl = Properties.Settings.Default.ChimeUrl;
			if (!string.IsNullOrEmpty(savedUrl))
			{
				_chimeUrl = savedUrl;
				txtChimeServerUrl.Text = savedUrl;
			}

			chkPlaySound.Checked = Properties.Settings.Default.PlaySound;
			chkStartAutomatically.Checked = Properties.Settings.Default.StartAutomatically;

			tsslVersionNumber.Text = GetType().Assembly.GetName().Version.ToString();
			// Only the folder path is shown here; llLogs_LinkClicked opens whatever this text
			// holds.
			llLogs.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ChimeAlertsAssistant");
		}

		private void LogSystemInfo()
		{
			var systemInfo = new StringBuilder("\r\nSystem information:\r\n");
			systemInfo.AppendLine($"OS: {Environment.OSVersion}");
			systemInfo.AppendLine($"CLR Version: {Environment.Version}");
			string iectrlver;
			// This WebBrowser is created only to read the version of the browser control that
			// Login embeds, and it is disposed at once.
			using (var webBrowser = new WebBrowser())
			{
				iectrlver = webBrowser.Version.ToString();
			}
			systemInfo.AppendLine($"Internet Explorer Version for Embedded WebBrowser: {iectrlver}");
			Log.Debug(systemInfo.ToString());
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			// _chimeUrl is non-empty here only when the constructor found a saved URL, so a first
			// run waits for the user.
			if (!string.IsNullOrEmpty(_chimeUrl))
			{
				// Connect automatically
				btnConnect_Click(this, EventArgs.Empty);
			}
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			try
			{
				if (!txtChimeServerUrl.Text.StartsWith("https://"))
				{
					txtChimeServerUrl.Text = $"https://{txtChimeServerUrl.Text}";
				}

				_chimeUrl = txtChimeServerUrl.Text;
				
				Log.Debug($"Connecting to {_chimeUrl}");

				// Show the login window and wait for the cookies to be saved
				lblConnectionState.Text = "Connecting...";
				// Show does not block, so the connection continues later in
				// LoginOnCookiesObtained. A new Login window is made on every click.
				var login = new Login(_chimeUrl);
				login.CookiesObtained += LoginOnCookiesObtained;
				login.Show();
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				MessageBox.Show($"Error connecting to Chime\r\n{ex.Message}", "Error Connecting to Chime", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Invoke(new MethodInvoker(() =>
				{
					picConnection.Image = Properties.Resources.error;
					lblConnectionState.Text = "Disconnected";
				}));
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by Login, hence the Invoke calls. If cookies arrive
		/// for a URL other than the current _chimeUrl, for example from an older login window,
		/// neither branch runs.
		/// </summary>
		private void LoginOnCookiesObtained(object sender, GetCookieArgs e)
		{
			try
			{
				if (e.Cookies != null && e.Url == _chimeUrl)
				{
					// The cookie string from Login is separated by ';', but SetCookies expects
					// ','; for example "a=1; b=2" becomes "a=1, b=2".
					Cookies.SetCookies(new Uri(e.Url), e.Cookies.Replace(';', ','));
                	Log.Debug("Authentication cookies obtained");

					ConnectSignalR(_chimeUrl);

					// ConnectSignalR handles its own errors, so the URL is saved once it returns,
					// whether or not the hub connected.
					Properties.Settings.Default.ChimeUrl = _chimeUrl;
					Properties.Settings.Default.Save();
				}
                else if (e.Cookies == null)
                {
					MessageBox.Show($"Unable to authenticate with Chime at {_chimeUrl}", "Unable to Log In", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Invoke(new MethodInvoker(() =>
					{
						picConnection.Image = Properties.Resources.error;
						lblConnectionState.Text = "Disconnected";
					}));
                }
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				Invoke(new MethodInvoker(() =>
				{
					picConnection.Image = Properties.Resources.error;
					lblConnectionState.Text = "Disconnected";
				}));
			}
		}

		/// <summary>
		/// Disposes any earlier connection, builds a new one on the shared cookies, subscribes to
		/// its events and blocks on Start.
		/// </summary>
		private void ConnectSignalR(string url)
		{
			try
			{
				if (HubConnection != null)
				{
					HubConnection.Dispose();
					HubConnection = null;
					AlertProxy = null;
					Invoke(new MethodInvoker(() => picConnection.Image = Properties.Resources.error));
				}

				Log.Debug($"Connecting SignalR to {url}");
				HubConnection = new HubConnection(url)
				{
					CookieContainer = Cookies
				};

				HubConnection.StateChanged += HubConnectionOnStateChanged;
				HubConnection.Error += ex => { Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex); };
				HubConnection.Closed += Reconnect;
				HubConnection.Reconnecting += () => { Reconnecting = true; };
				HubConnection.Reconnected += () => { Reconnecting = false; };

				// The proxy and its "ShowAlert" handler are registered before Start, because the
				// SignalR client accepts hub proxies only before the connection starts.
				AlertProxy = HubConnection.CreateHubProxy("AlertHub");
				AlertProxy.On<HubAlertModel>("ShowAlert", ShowAlert);

				Log.Debug("Starting hub connection to Chime");
				HubConnection?.Start().Wait();
			}
			catch(Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				// Start().Wait() wraps failures in an AggregateException, so the real cause is the
				// inner exception.
				var innerException = ex.InnerException;
				if (innerException is HttpClientException httpException)
				{
					// An HTTP failure shows its status line, for example "401 Unauthorized".
					MessageBox.Show($"Unable to connect to Chime\r\n{(int)httpException.Response.StatusCode} {httpException.Response.ReasonPhrase}", "Unable to Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show($"Unable to connect to Chime\r\n{innerException?.Message}", "Unable to Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				Invoke(new MethodInvoker(() =>
				{
					picConnection.Image = Properties.Resources.error;
					lblConnectionState.Text = "Disconnected";
				}));
			}
		}

		/// <summary>
		/// Wired to Closed. A restart happens only when the connection closes while the client was
		/// trying to reconnect. A close with no prior Reconnecting event does nothing. The flag is
		/// cleared before ConnectSignalR, so if disposing the old connection there raises Closed
		/// again, that call does nothing.
		/// </summary>
		private void Reconnect()
		{
			if (Reconnecting)
			{
				Reconnecting = false;
				ConnectSignalR(_chimeUrl);
			}
		}

		/// <summary>
		/// Only Connected shows the check image; every other state shows the error image, and the
		/// label shows the state name, such as "Reconnecting".
		/// </summary>
		private void HubConnectionOnStateChanged(StateChange change)
		{
			Log.Debug($"SignalR state change: {change.OldState} => {change.NewState}");

			if (change.NewState == ConnectionState.Connected)
			{
				Invoke(new MethodInvoker(() =>
				{
					picConnection.Image = Properties.Resources.check;
					lblConnectionState.Text = change.NewState.ToString();
				}));
			}
			else
			{
				Invoke(new MethodInvoker(() =>
				{
					picConnection.Image = Properties.Resources.error;
					lblConnectionState.Text = change.NewState.ToString();
				}));
			}
		}

		/// <summary>
		/// Called on a SignalR thread. The alert window is created through Invoke so it belongs to
		/// the UI thread, and errors while creating it are logged and kept out of Invoke.
		/// </summary>
		private void ShowAlert(HubAlertModel alert)
		{
			Log.Debug(JsonConvert.SerializeObject(alert));
			// Run this on the GUI thread
			Invoke(new MethodInvoker(() =>
			{
				try
				{
					Log.Info($"Show popup browser alert: {alert.ViewUrl}");
					var browser = new BrowserAlert {AlertData = alert};
					browser.Show();
				}
				catch (Exception ex)
				{
					Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				}

			}));
		}

		private void tsmExit_Click(object sender, EventArgs e)
		{
			Exit();
		}

		/// <summary>
		/// The form has no control box, so the menu Exit items are the way out. The connection is
		/// disposed only when its state is Connected.
		/// </summary>
		private void Exit()
		{
			if (HubConnection != null)
			{
				if (HubConnection.State == ConnectionState.Connected)
				{
					HubConnection.Dispose();
					HubConnection = null;
				}
			}
			Application.Exit();
		}

		private void _trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ShowHide();
		}

		/// <summary>
		/// Shared by the tray double-click and the "Minimize to tray" menu item.
		/// </summary>
		private void ShowHide()
		{
			if (Visible)
			{
				Hide();
			}
			else
			{
				Show();
			}
		}

		private void chkPlaySound_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				Properties.Settings.Default.PlaySound = chkPlaySound.Checked;
				Properties.Settings.Default.Save();
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				MessageBox.Show($"Error saving setting PlaySound\r\n{ex.Message}", "Error Saving Setting", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void chkStartAutomatically_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// The startup registration runs before the setting is saved. If Utility throws,
				// the setting stays unchanged and the error is shown.
				if (chkStartAutomatically.Checked)
				{
					Utility.AddApplicationToStartup();
				}
				else
				{
					Utility.RemoveApplicationFromStartup();
				}
				Properties.Settings.Default.StartAutomatically = chkStartAutomatically.Checked;
				Properties.Settings.Default.Save();
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				MessageBox.Show($"Error saving setting StartAutomatically\r\n{ex.Message}", "Error Saving Setting", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void llLogs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the log folder through the shell.
			Process.Start(new ProcessStartInfo
			{
				FileName = llLogs.Text,
				UseShellExecute = true,
				Verb = "open"
			});
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Exit();
		}

		private void minimizeToTrayToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowHide();
		}

		private void tsmOpen_Click(object sender, EventArgs e)
		{
			// Unlike ShowHide, this never hides the form.
			if (!Visible)
			{
				Show();
			}
		}
	}

	/// <summary>
	/// Payload of a "ShowAlert" hub message, which the SignalR client deserializes from JSON and
	/// which is passed to BrowserAlert as AlertData.
	/// </summary>
	public class HubAlertModel
	{
		public string Recipient { get; set; }
		public Uri ViewUrl { get; set; }
		public AlertWindowPosition WindowPosition { get; set; }
		public AlertWindowSize WindowSize { get; set; }
		public AlertStyle AlertStyle { get; set; }
		public string AlertTitle { get; set; }
	}
}
