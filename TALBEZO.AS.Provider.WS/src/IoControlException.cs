/*
 * Exception that the fan sensor's reading and threshold methods catch separately, logging it and
 * then rethrowing or resetting thresholds.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public class IoControlException:Exception {
        public IoControlException() { }
        public IoControlException(string message) : base(message) { }
        public IoControlException(string message, Exception inner) : base(message, inner) { }
    }
}
