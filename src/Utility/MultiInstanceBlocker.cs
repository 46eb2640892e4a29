/*
 * Uses a named system mutex so that only one holder of a name exists at a time. Start takes
 * ownership or reports that someone else already has it, and Stop gives ownership back.
 */
using System.Threading;

namespace Utility
{
    public class MultiInstanceBlocker
    {
        private readonly string _name;
        private Mutex _mutex;

        public MultiInstanceBlocker(string name)
        {
            _name = name;
        }

        public bool Start()
        {
            // initiallyOwned makes the calling thread the owner. createdNew is false whenever a
            // mutex with this name already exists.
            Mutex mutex = new Mutex(true, _name, out bool createdNew);
            if (!createdNew)
            {
                // An open handle would keep the mutex alive after the first instance ends.
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            return true;
        }

        /// <summary>
        /// Returns false when Start never succeeded or Stop has already run.
        /// </summary>
        public bool Stop()
        {
            if (_mutex == null)
            {
                return false;
            }
            // Mutex ownership is tied to a thread, so this must run on the thread that called
            // Start.
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
            return true;
        }
    }
}
