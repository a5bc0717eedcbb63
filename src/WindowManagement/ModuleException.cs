/*
 * An internal exception type that only passes its message to the base Exception.
 */
using System;

namespace PaddyDotNet.WindowManagement
{
    class ModuleException : Exception
    {
        public ModuleException(string message) : base(message) {}
    }
}
