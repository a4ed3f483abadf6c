/*
 * Fan sensor code passes this up from ObtainCurrentReading without logging and answers it in
 * UpdateThreshold by resetting the thresholds without logging.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public class SensorIsNotImplementedException : Exception {
        public SensorIsNotImplementedException() { }
        public SensorIsNotImplementedException(string message) : base(message) { }
        public SensorIsNotImplementedException(string message, Exception inner) : base(message, inner) { }
    }
}
