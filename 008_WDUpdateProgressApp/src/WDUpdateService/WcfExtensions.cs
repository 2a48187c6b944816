/*
 * Runs a caller-supplied action against an UpdateServiceClient while the client is registered for
 * service callbacks. The code then blocks on a pair of wait handles and finally unregisters and
 * closes the client. Using does this on the calling thread and rethrows any failure after aborting
 * the client. UsingThread moves the same sequence onto a new thread through RunInThread, which
 * logs and aborts but does not rethrow.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using WDUpdateService;
using WDSoftwareServicesLib;

namespace WDUpdateService
{
    public static class WcfExtensions
    {
        public static void UsingThread<T> ( this T client, AutoResetEvent exitEvent, Action<T> work )
            where T : UpdateServiceClient
        {
                // In a thread this time!
            Thread t = new Thread (delegate() { RunInThread (client, exitEvent, work); } );
            t.Start ();
        }

        public static void Using<T> (this T client, AutoResetEvent exitEvent, Action<T> work)
            where T : UpdateServiceClient
        {
            try
            {
                if( null == exitEvent )
                    Log.Warning( "Using: exitEvent == null");

                // WaitAny returns the index of the signalled handle: 0 for this local event and 1
                // for exitEvent.
                AutoResetEvent callbackEvent = new AutoResetEvent( false );
                AutoResetEvent[] events = new AutoResetEvent[2];
                events[0] = callbackEvent;
                events[1] = exitEvent;
                // Registration happens before work runs, and the returned id is kept for
                // UnregisterCallback.
                string regid = client.RegisterCallback();
                work (client);
                // There is no timeout, so this call blocks until a handle is signalled.
                if( WaitHandle.WaitAny( events, Timeout.InfiniteTimeSpan, false ) == 0 )
                    Console.WriteLine( "Operation Cancelled.");

                try
                {
                    // If unregistering or closing raises CommunicationException, Abort tears the
                    // channel down instead of closing it gracefully.
                    client.UnregisterCallback( regid );
                    client.Close ();
                }
                catch (CommunicationException )
                {
                    client.Abort ();
                }
            }
            catch (CommunicationException ex)
            {
                // Every outer failure is logged, then the client is aborted, and the exception is
                // rethrown to the caller.
                Log.Except("CommunicationException: {0}. Aborting Client Connection.", ex.Message );
                client.Abort ();
                throw;
            }
            catch (TimeoutException ex)
            {
                Log.Except("TimeoutException: {0}. Aborting Client Connection.", ex.Message );
                client.Abort ();
                throw;
            }
            catch (Exception ex)
            {
                Log.Except("Exception: {0}. Aborting Client Connection.", ex.Message);
                client.Abort ();
                throw;
            }
        }

        /// <summary>
        /// Same steps as Using, but every exception is only logged and the client aborted, so
        /// nothing escapes the thread started by UsingThread.
        /// </summary>
        private static void RunInThread<T> (T client, AutoResetEvent exitEvent, Action<T> work)
            where T : UpdateServiceClient
        {
            try
            {
                if( null == exitEvent )
                    Log.Except( "Using: exitEvent == null");

                AutoResetEvent[] events = new AutoResetEvent[] { new AutoResetEvent( false ), exitEvent };
                string regid = client.RegisterCallback();
                work (client);
                if( WaitHandle.WaitAny( events, Timeout.InfiniteTimeSpan, false ) == 0 )
                    Console.WriteLine( "Operation Cancelled.");

                try
                {
                    client.UnregisterCallback( regid );
                    client.Close ();
                }
                catch (CommunicationException )
                {
                    client.Abort ();
                }
            }
            catch (CommunicationException ex)
            {
                Log.Except("CommunicationException: {0}. Aborting Client Connection.", ex.Message );
                client.Abort ();
            }
            catch (TimeoutException ex)
            {
                Log.Except("TimeoutException: {0}. Aborting Client Connection.", ex.Message );
                client.Abort ();
            }
            catch (Exception ex)
            {
                Log.Except("Exception: {0}. Aborting Client Connection.", ex.Message);
                client.Abort ();
            }
        }
    }
}
