/*
 * Serializable exception with the usual three constructors; it adds nothing beyond the base
 * Exception.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public class UpdateFailureException : Exception {
        public UpdateFailureException() { }
        public UpdateFailureException(string message) : base(message) { }
        public UpdateFailureException(string message, Exception inner) : base(message, inner) { }
    }
}
