/*
 * Serializable exception with message and inner-exception constructors; the parameterless
 * constructor is private, so a message is required.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public class FileHandleColseException : Exception {

        private FileHandleColseException() { }
        public FileHandleColseException(string message) : base(message) { }
        public FileHandleColseException(string message, Exception inner) : base(message, inner) { }
    }
}
