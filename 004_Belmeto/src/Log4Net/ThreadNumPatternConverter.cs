/*
 * Renders the %threadnum layout token. It writes the managed thread id of the logging thread, or
 * "Pipeline" when that thread is named "Pipeline Execution Thread".
 */
using System.IO;
using System.Threading;
using log4net.Core;
using log4net.Layout.Pattern;

namespace Belmeto.Log4Net
{
    public class ThreadNumPatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            // Reads the thread that runs the layout, not a thread stored on the event.
            Thread thread = Thread.CurrentThread;
            if (thread.Name != null)
            {
                if (thread.Name == "Pipeline Execution Thread")
                {
                    writer.Write("Pipeline");
                    return;
                }
                writer.Write(Thread.CurrentThread.ManagedThreadId);
                return;
            }
            writer.Write(Thread.CurrentThread.ManagedThreadId);
        }
    }
}
