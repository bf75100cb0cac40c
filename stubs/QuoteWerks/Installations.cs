// Stand-in of the quoting program's backend (ProgID "QuoteWerksBackend.Installations"): one
// installation, whose Application tells whether the program runs and starts it. Sign-in is not
// checked: any user name and password start it.
using System.Runtime.InteropServices;

using QuoteWerksBackend;

namespace QuoteWerksStandIn
{
    [ProgId("QuoteWerksBackend.Installations")]
    public class Installations : QuoteWerksBackend.Installations
    {
        public QuoteWerksBackend.Installation DefaultInstallation
        {
            get { return new Installation(); }
        }
    }

    public class Installation : QuoteWerksBackend.Installation
    {
        public _UI Application
        {
            get { return new UI(); }
        }
    }

    public class UI : _UI
    {
        public bool IsRunning
        {
            get { return QuoteProgram.Running; }
        }

        /// <summary>Starts the program at once, so the time-out is left as given.</summary>
        public short start(string sUserName, string sPassword, ref short iTimeOutSeconds)
        {
            QuoteProgram.Start();
            return 0;
        }
    }
}
