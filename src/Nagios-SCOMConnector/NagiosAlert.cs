/*
 * Holds one outgoing alert as host, service, numeric state and text; the Transformer fills it from
 * a management-group alert, and processing rules may overwrite any field afterwards.
 */
namespace NagiosService
{
    class NagiosAlert
    {
        /// <summary>
        /// State codes set by Transformer: 0 OK, 1 WARNING, 2 ERROR, 3 UNKNOWN. State is a plain
        /// int, so rules can also store values outside this set.
        /// </summary>
        public const int UNKNOWN = 3;
        public const int OK = 0;
        public const int WARNING = 1;
        public const int ERROR = 2;

        private string host;
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        private string service;
        public string Service
        {
            get { return service; }
            set { service = value; }
        }

        private int state;
        public int State
        {
            get { return state; }
            set { state = value; }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}
