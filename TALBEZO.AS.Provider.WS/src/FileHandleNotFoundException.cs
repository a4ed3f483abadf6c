/*
 * Serializable exception type whose parameterless constructor is private, so creating it always
 * needs a message, optionally with an inner exception.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public class FileHandleNotFoundException : Exception {
        private FileHandleNotFoundException() { }
        public FileHandleNotFoundException(string message) : base(message) { }
        public FileHandleNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
