/*
 * Exception that carries only a message, for scale errors.
 */
using System;

namespace JalteTo.ScaleLib.Scale {
    public class ScaleException : Exception {
        public ScaleException(string message) : base(message) {
        }
    }
}
