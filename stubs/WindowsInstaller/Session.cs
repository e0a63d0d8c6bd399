// Stand-in for Windows Installer's managed session (the host that loads the custom actions),
// which can't run here. Only what the custom actions use: properties and the installer log.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly IDictionary<string, string> _properties;

        /// <summary>
        /// The session reads and writes its properties in the given dictionary, so the host sees
        /// what the custom action set.
        /// </summary>
        public Session(IDictionary<string, string> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property never set reads as an empty string; setting null or empty clears it.
        /// </summary>
        public string this[string property]
        {
            get { return _properties.TryGetValue(property, out var value) ? value : string.Empty; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    _properties.Remove(property);
                else
                    _properties[property] = value;
            }
        }

        /// <summary>
        /// Writes one line of the installer log to standard output.
        /// </summary>
        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }
}
