/*
 * Configures log4net from the app configuration, sets Windows Forms rendering defaults, then runs
 * Form1 until it closes.
 */
using System;
using System.Windows.Forms;
using log4net.Config;

namespace TeamsAlertApp
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			XmlConfigurator.Configure();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
