/*
 * Hosts an embedded browser so the user can sign in at the server URL, then reads the browser's
 * cookies for that URL through WinINet and passes them on. Login_Load starts navigation.
 * DocumentCompleted fires for each page of the sign-in, and only a return to the server URL itself
 * triggers GetCookies. The result is raised as CookiesObtained on a thread-pool thread and the
 * window closes. Cookies is null when reading fails.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace TeamsAlertApp
{
	public partial class Login : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly string _chimeUrl;
		public event EventHandler<GetCookieArgs> CookiesObtained;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

		[DllImport("wininet.dll", EntryPoint = "InternetGetCookieEx", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool InternetGetCookieEx(
			string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize, int dwFlags, IntPtr lpReserved);

		[DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
		private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
		private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

		public Login()
		{
			InitializeComponent();
		}

		public Login(string chimeUrl) : this()
		{
			_chimeUrl = chimeUrl;
		}

		/// <summary>
		/// Returns the cookie string for the URL, or null when both reads fail.
		/// </summary>
		public static string GetCookies(string uri)
		{
			string cookieData;
			// The first try uses 1024 characters. On ERROR_INSUFFICIENT_BUFFER the call has
			// written the needed size into datasize, so the builder is grown to that length and
			// the call is repeated once.
			int datasize = 1024;
			var cookieDataBuilder = new StringBuilder(datasize);

			// Without this flag, HttpOnly cookies would be left out of the result.
			var flags = INTERNET_COOKIE_HTTPONLY;
			if (!InternetGetCookieEx(uri, null, cookieDataBuilder, ref datasize, flags, IntPtr.Zero))
			{
				cookieData = null;
				var lastError = Marshal.GetLastWin32Error();
				if (lastError == ERROR_INSUFFICIENT_BUFFER)
				{
					cookieDataBuilder.Length = datasize;
					if (InternetGetCookieEx(uri, null, cookieDataBuilder, ref datasize, flags, IntPtr.Zero))
					{
                        cookieData = cookieDataBuilder.ToString();
					}
					else
					{
                        lastError = Marshal.GetLastWin32Error();
						Log.Error($"Error retrieving Chime authentication cookie - error code = {lastError}");
					}
				}
				else
				{
					Log.Error($"Error retrieving Chime authentication cookie - error code = {lastError}");
				}				
			}
			else
			{
				cookieData = cookieDataBuilder.ToString();
			}

			// Clears all in-memory cookies, only once they are read: InternetGetCookieEx returns
			// in-memory cookies too, and the sign-in's session cookies are among them
			InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);

			return cookieData;
		}

		private void wbChime_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
				Log.Debug($"Navigated to {e.Url}");
				// Pages passed through during sign-in are ignored. Cookies are read only when
				// navigation comes back to the server URL itself. Both sides are written as a Uri,
				// which adds the "/" that a bare host name lacks.
				if (string.Equals(e.Url.ToString(), new Uri(_chimeUrl).ToString(), StringComparison.OrdinalIgnoreCase))
				{
					Log.Debug($"Getting auth cookies for {_chimeUrl}");
					var cookies = GetCookies(_chimeUrl);

					OnCookiesObtained(new GetCookieArgs
					{
						Url = _chimeUrl,
						Cookies = cookies
					});

					// The window closes without waiting for the subscriber, which runs on another
					// thread.
					Close();
				}
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
			}
		}

		/// <summary>
		/// Runs subscribers on the thread pool, so a blocking connect in a handler does not stall
		/// this window's UI thread. Handler exceptions are logged here, because an unhandled
		/// exception on a pool thread ends the process.
		/// </summary>
		protected virtual void OnCookiesObtained(GetCookieArgs e)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					CookiesObtained?.Invoke(this, e);
				}
				catch (Exception ex)
				{
					Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
				}
			});
		}

		private void Login_Load(object sender, EventArgs e)
		{
			try
			{
				wbChime.Navigate(_chimeUrl);
			}
			catch (Exception ex)
			{
				Log.Error($"Exception in {ex.TargetSite.Name}: {ex.Message}", ex);
			}
		}
	}

	/// <summary>
	/// Cookies holds the "name=value; name=value" string from GetCookies, or null. Url is the URL
	/// the window was opened with, which the subscriber compares with its own.
	/// </summary>
	public class GetCookieArgs : EventArgs
	{
		public string Cookies { get; set; }
		public string Url { get; set; }
	}
}
