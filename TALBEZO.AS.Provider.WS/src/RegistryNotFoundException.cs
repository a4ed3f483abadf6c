/*
 * Serializable exception with the usual three constructors; it adds no fields or behavior to
 * Exception itself.
 */
using System;

namespace TALBEZO.AS.Provider.WS {
    [Serializable]
    public  class RegistryNotFoundException:Exception {
        public RegistryNotFoundException() { }
        public RegistryNotFoundException(string message) : base(message) { }
        public RegistryNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
