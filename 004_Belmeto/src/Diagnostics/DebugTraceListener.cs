/*
 * Trace listener that, while Enabled, breaks into an attached debugger on each WriteLine; Write
 * calls and runs with no debugger attached do nothing, and no text is written anywhere.
 */
using System.Diagnostics;

namespace Belmeto.Diagnostics
{
    public class DebugTraceListener : TraceListener
    {
        public bool Enabled { get; set; }

        public override void Write(string message)
        {
            //Do nothing
        }

        public override void WriteLine(string message)
        {
            if (Enabled)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }
    }
}
