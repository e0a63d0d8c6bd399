/*
 * Puts either an installer Session or a StringDictionary behind one string indexer, so the same
 * property-filling code can write to a live installer session or to a plain dictionary.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Collections.Specialized;

namespace SettingsImporter
{
    public class SessionUnion
    {
        private readonly Session _session;
        private readonly StringDictionary _stringDict;

        public SessionUnion(Session s)
        {
            _session = s;
        }
        public SessionUnion(StringDictionary s)
        {
            _stringDict = s;
        }
        /// <summary>
        /// The Session takes precedence. If neither backing store is set, get returns an empty
        /// string and set discards the value.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (_session != null)
                    return _session[key];
                else if (_stringDict != null)
                    return _stringDict[key];

                return string.Empty;
            } 
            set
            {
                if (_session != null)
                    _session[key] = value;
                else if (_stringDict != null)
                    _stringDict[key] = value;
            }
        }
    }
}
