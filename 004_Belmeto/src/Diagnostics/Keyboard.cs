/*
 * Polls Console.KeyAvailable on a background thread every 20 ms and sets AvailableEvent once a key
 * is waiting, without reading the key. Setting StopEvent, through Stop or Dispose, ends the
 * polling, and StopOnAvailable ends it at the first key.
 */
using System;
using System.Threading;

namespace Belmeto.Diagnostics
{
    internal class Keyboard : IDisposable
    {
        public Keyboard()
        {
            // Polling starts in the constructor; as a background thread it does not keep the
            // process alive.
            new Thread(ThreadProc) { IsBackground = true }.Start();
        }

        public ManualResetEvent AvailableEvent { get; } = new ManualResetEvent(false);
        public ManualResetEvent StopEvent { get; } = new ManualResetEvent(false);

        public bool StopOnAvailable { get; set; }

        public void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            StopEvent.Set();
        }

        public void ThreadProc()
        {
            while (!StopEvent.WaitOne(0))
            {
                if (Console.KeyAvailable)
                {
                    // AvailableEvent is manual-reset, so it stays set until a caller resets it.
                    AvailableEvent.Set();
                    if (StopOnAvailable)
                    {
                        Stop();
                    }
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
        }
    }
}
