using System.Reflection;
using Microsoft.Win32;

namespace TeamsAlertApp
{
	/// <summary>
	/// Adds or removes the program in the current user's start-up (Run) registry key.
	/// </summary>
	public static class Utility
	{
		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string ValueName = "TeamsAlertApp";

		public static void AddApplicationToStartup()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				key.SetValue(ValueName, $"\"{Assembly.GetExecutingAssembly().Location}\"");
			}
		}

		public static void RemoveApplicationFromStartup()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				key.DeleteValue(ValueName, false);
			}
		}
	}
}
