using System;
using System.Diagnostics;
using System.Media;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace TeamsAlertApp {
    public partial class BrowserAlert : Form {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public HubAlertModel AlertData { get; set; }

        public BrowserAlert() {
            InitializeComponent();
        }

        private void BrowserAlert_Load(object sender, EventArgs e) {
            // One try covers every step, so an exception in any of them skips all later steps. For
            // example, a null AlertData or a failing chime leaves the title, URL, size and
            // position unset.
            try {
                if (Properties.Settings.Default.PlaySound) {
                    SoundPlayer audio = new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream("TeamsAlertApp.Chime.wav"));
                    audio.Play();
                }

                // Without a control box there is no title-bar close, so the Close button is the
                // visible way to end the alert.
                ControlBox = false;
                Text = AlertData.AlertTitle;
                webBrowser.Url = AlertData.ViewUrl;

                // A value outside these three cases keeps the designer size.
                switch (AlertData.WindowSize) {
                    case AlertWindowSize.Small:
                        Width = 600;
                        Height = 400;
                        break;
                    case AlertWindowSize.Medium:
                        Width = 800;
                        Height = 600;
                        break;
                    case AlertWindowSize.Large:
                        Width = 900;
                        Height = 700;
                        break;
                }

                // This runs after sizing because the placement methods subtract Width and Height.
                // For example, Medium at LowerRight on a 1920×1040 working area gives Left 1120
                // and Top 440.
                switch (AlertData.WindowPosition) {
                    case AlertWindowPosition.LowerLeft:
                        PlaceLowerLeft();
                        break;
                    case AlertWindowPosition.LowerRight:
                        PlaceLowerRight();
                        break;
                    case AlertWindowPosition.UpperLeft:
                        PlaceUpperLeft();
                        break;
                    case AlertWindowPosition.UpperRight:
                        PlaceUpperRight();
                        break;
                }

                // Any navigation to the view URL's host closes the window once it has navigated,
                // so that a form's submit reaches the server before the browser is disposed.
                // Navigations to other hosts are cancelled, so the page never leaves the alert view.
                webBrowser.Navigating += (o, args) => {
                    try {
                        Uri uri = AlertData.ViewUrl;
                        // Only hosts are compared, ignoring case. Scheme, port and path do not
                        // matter, so http and https on the same host both count as the view's own
                        // site.
                        if (string.Equals(args.Url.Host, uri.Host, StringComparison.InvariantCultureIgnoreCase)) {
                            webBrowser.Navigated += (s, a) => Close();
                        }
                        else {
                            // Only http and https links are passed to the default browser. Other
                            // schemes are cancelled without opening anything.
                            if (args.Url.Scheme == Uri.UriSchemeHttp || args.Url.Scheme == Uri.UriSchemeHttps) {
                                Process.Start(args.Url.ToString());
                            }
                            args.Cancel = true;
                        }
                    }
                    catch (Exception ex) {
                        // If this throws before Cancel is set, the navigation goes ahead inside
                        // the alert.
                        Log.Error($"Exception in {ex.TargetSite.Name}", ex);
                    }
                };

            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        private void PlaceUpperLeft() {
            try {
                Screen primaryScreen = Screen.PrimaryScreen;

                this.Left = primaryScreen.WorkingArea.Left;
                this.Top = primaryScreen.WorkingArea.Top;

            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }

        }

        /// <summary>
        /// Uses the screen whose working area starts furthest left. On a tie, the earlier screen in
        /// AllScreens wins.
        /// </summary>
        private void PlaceUpperLeftAcrossScreens() {
            try {
                Screen minScreen = Screen.AllScreens[0];
                foreach (Screen screen in Screen.AllScreens) {
                    if (screen.WorkingArea.Left < minScreen.WorkingArea.Left) {
                        minScreen = screen;
                    }
                }

                this.Left = minScreen.WorkingArea.Left;
                this.Top = minScreen.WorkingArea.Top;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        private void PlaceUpperRight() {
            try {
                Screen primaryScreen = Screen.PrimaryScreen;

                // Right is exclusive, so the window's right edge lands exactly on the working
                // area's edge.
                this.Left = primaryScreen.WorkingArea.Right - this.Width;
                this.Top = primaryScreen.WorkingArea.Top;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// Uses the screen whose working area ends furthest right. On a tie, the earlier screen in
        /// AllScreens wins.
        /// </summary>
        private void PlaceUpperRightAcrossScreens() {
            try {
                Screen maxScreen = Screen.AllScreens[0];
                foreach (Screen screen in Screen.AllScreens) {
                    if (screen.WorkingArea.Right > maxScreen.WorkingArea.Right) {
                        maxScreen = screen;
                    }
                }

                this.Left = maxScreen.WorkingArea.Right - this.Width;
                this.Top = maxScreen.WorkingArea.Top;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }

        }

        private void PlaceLowerLeft() {
            try {
                Screen primaryScreen = Screen.PrimaryScreen;

                this.Left = primaryScreen.WorkingArea.Left;
                this.Top = primaryScreen.WorkingArea.Bottom - this.Height;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        private void PlaceLowerLeftAcrossScreens() {
            try {
                Screen minScreen = Screen.AllScreens[0];
                foreach (Screen screen in Screen.AllScreens) {
                    if (screen.WorkingArea.Left < minScreen.WorkingArea.Left) {
                        minScreen = screen;
                    }
                }

                this.Left = minScreen.WorkingArea.Left;
                this.Top = minScreen.WorkingArea.Bottom - this.Height;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        private void PlaceLowerRight() {
            try {
                Screen primaryScreen = Screen.PrimaryScreen;

                this.Left = primaryScreen.WorkingArea.Right - this.Width;
                this.Top = primaryScreen.WorkingArea.Bottom - this.Height;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }

        private void PlaceLowerRightAcrossScreens() {
            try {
                Screen maxScreen = Screen.AllScreens[0];
                foreach (Screen screen in Screen.AllScreens) {
                    if (screen.WorkingArea.Right > maxScreen.WorkingArea.Right) {
                        maxScreen = screen;
                    }
                }

                this.Left = maxScreen.WorkingArea.Right - this.Width;
                this.Top = maxScreen.WorkingArea.Bottom - this.Height;
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }

        }

        private void btnOK_Click(object sender, EventArgs e) {
            try {
                // Document is null until a page has loaded. In that case the window is disposed
                // without submitting anything.
                if (webBrowser.Document != null) {
                    // Each form submit is a navigation, so it passes through the Navigating
                    // handler set up in Load, which closes the window once it has navigated.
                    foreach (HtmlElement el in webBrowser.Document.Forms) {
                        el.InvokeMember("submit");
                    }
                }
                // With a form submitted, the window is only hidden until that navigation is done.
                if (webBrowser.Document?.Forms.Count > 0) {
                    Hide();
                }
                else {
                    Dispose();
                }
            }
            catch (Exception ex) {
                Log.Error($"Exception in {ex.TargetSite.Name}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}", ex);
            }
        }
    }
}
