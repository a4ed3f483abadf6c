// Stand-in for Windows' named mutex, a kernel object that every process sees: Mono's named Mutex is local
// to one process. The name is a lock file in the temp folder, owned through a lock on its first byte.
// Compiled as source into the programs that exclude another process with a named mutex.
using System.IO;

namespace System.Threading
{
    public class Mutex
    {
        private readonly FileStream file;
        private bool owned;

        public Mutex(bool initiallyOwned, string name, out bool createdNew)
        {
            file = new FileStream(Path.Combine(Path.GetTempPath(), name.Replace('\\', '_') + ".mutex"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            createdNew = initiallyOwned && TryLock();
        }

        public bool WaitOne(int millisecondsTimeout)
        {
            var until = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            while (!TryLock() && (millisecondsTimeout == Timeout.Infinite || DateTime.UtcNow < until))
                Thread.Sleep(50);
            return owned;
        }

        public void ReleaseMutex()
        {
            if (!owned) throw new ApplicationException("The mutex is not owned by the caller.");
            file.Unlock(0, 1);
            owned = false;
        }

        private bool TryLock()
        {
            try { file.Lock(0, 1); return owned = true; }
            catch (IOException) { return owned; }
        }
    }
}
