/*
 * Two extension methods wrap a unit of work on an UpdateServiceClient in a fixed sequence:
 * register the callback, run the work, block until one of two wait handles is set, then unregister
 * and close, aborting the client if closing fails. UsingThread runs that sequence on a new thread
 * and only logs failures, while Using runs it on the caller's thread and rethrows them. The
 * registration is made before the work and removed only after the wait, so it spans the whole time
 * the caller is blocked.
 */
namespace WDUpdateService
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.ServiceModel;
    using WDSoftwareServicesLib;


    // Extension methods for easier usage
    public static class WcfExtensions
    {
        /// <summary>
        /// Mono's duplex client never ends its receive loop on Close and waits out the whole close
        /// timeout (one minute, whatever the binding says); the channel is aborted after this.
        /// </summary>
        static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(3);

        // Async
        public static void UsingThread<T>(this T client, AutoResetEvent exitEvent, Action<T> work)
            where T : UpdateServiceClient
        {
            // The thread is started and never joined, so the method returns at once and exceptions
            // inside it are logged and the client aborted rather than reaching the caller.
            new Thread(() =>
            {
                try
                {
                    if (exitEvent == null)
                        Log.Except("Using: exitEvent == null");

                    var updateCancelEvent = new AutoResetEvent(false);
                    // WaitAny returns the array index of the handle that was set, so 0 means
                    // updateCancelEvent and 1 means exitEvent.
                    var handles = new[] { updateCancelEvent, exitEvent };
                    var callbackid = client.RegisterCallback();
                    work(client);
                    // Blocks with no timeout until either handle is set.
                    var signalled = WaitHandle.WaitAny(handles);
                    if (signalled == 0)
                    {
                        Console.WriteLine("Operation Cancelled.");
                    }

                    try
                    {
                        // The id returned by RegisterCallback is passed back here, and Close is
                        // capped at CloseTimeout (3 seconds); if closing throws a communication or
                        // timeout error, Abort drops the channel instead.
                        client.UnregisterCallback(callbackid);
                        ((ICommunicationObject)client).Close(CloseTimeout);
                    }
                    catch (CommunicationException)
                    {
                        client.Abort();
                    }
                    catch (TimeoutException)
                    {
                        client.Abort();
                    }
                }
                catch (CommunicationException e)
                {
                    Log.Except("CommunicationException: {0}. Aborting Client Connection.", e.Message);
                    client.Abort();
                }
                catch (TimeoutException e)
                {
                    Log.Except("TimeoutException: {0}. Aborting Client Connection.", e.Message);
                    client.Abort();
                }
                catch (Exception e)
                {
                    Log.Except("Exception: {0}. Aborting Client Connection.", e.Message);
                    client.Abort();
                }
            }).Start();
        }

        /// <summary>
        /// Runs the same sequence as UsingThread, but synchronously, blocking the calling thread
        /// until a handle is set.
        /// </summary>
        public static void Using<T>(this T client, AutoResetEvent exitEvent, Action<T> work)
            where T : UpdateServiceClient
        {
            try
            {
                if (exitEvent == null)
                    Log.Warning("Using: exitEvent == null");

                var updateCancelEvent = new AutoResetEvent(false);
                var handles = new[] { updateCancelEvent, exitEvent };
                var callbackid = client.RegisterCallback();
                work(client);
                var signalled = WaitHandle.WaitAny(handles);
                if (signalled == 0)
                {
                    Console.WriteLine("Operation Cancelled.");
                }

                try
                {
                    client.UnregisterCallback(callbackid);
                    ((ICommunicationObject)client).Close(CloseTimeout);
                }
                catch (CommunicationException)
                {
                    client.Abort();
                }
                catch (TimeoutException)
                {
                    client.Abort();
                }
            }
            catch (CommunicationException e)
            {
                Log.Except("CommunicationException: {0}. Aborting Client Connection.", e.Message);
                client.Abort();
                // A bare throw rethrows the original exception with its stack trace after the
                // client has been aborted.
                throw;
            }
            catch (TimeoutException e)
            {
                Log.Except("TimeoutException: {0}. Aborting Client Connection.", e.Message);
                client.Abort();
                throw;
            }
            catch (Exception e)
            {
                Log.Except("Exception: {0}. Aborting Client Connection.", e.Message);
                client.Abort();
                throw;
            }
        }
    }
}
