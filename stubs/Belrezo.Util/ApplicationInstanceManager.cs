// Stand-in for Belrezo.Util.ApplicationInstanceManager and InstanceCallbackEventArgs (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Threading;

namespace Belrezo.Util
{
    /// <summary>
    /// Single-instance check over a named event. The first process to create the event owns it
    /// and waits on it; a later process with the same name signals the event and is told to stop.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        private static EventWaitHandle _instanceEvent;
        private static RegisteredWaitHandle _registeredWait;

        /// <summary>
        /// Returns true for the first instance with this name, which from then on gets
        /// <paramref name="callback"/> each time a later instance starts. Returns false when
        /// another instance already owns the name, after signalling it.
        /// </summary>
        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback)
        {
            string eventName = "SingleInstance." + (string.IsNullOrEmpty(name) ? "Application" : name) + "." + Environment.UserName;
            bool createdNew;
            EventWaitHandle handle;
            try
            {
                handle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out createdNew);
            }
            catch (Exception)
            {
                // Named events are not available here (for example an unsupported platform or a
                // name held by another kind of object), so the check cannot be made: carry on as
                // the only instance.
                return true;
            }

            if (!createdNew)
            {
                try
                {
                    handle.Set();
                }
                catch (Exception)
                {
                }
                handle.Close();
                return false;
            }

            _instanceEvent = handle;
            if (callback != null)
            {
                _registeredWait = ThreadPool.RegisterWaitForSingleObject(_instanceEvent,
                    delegate(object state, bool timedOut)
                    {
                        if (!timedOut)
                        {
                            callback(_instanceEvent, new InstanceCallbackEventArgs());
                        }
                    },
                    null, Timeout.Infinite, false);
            }
            return true;
        }
    }

    /// <summary>
    /// Passed to the first instance when a later instance was started.
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
    }
}
