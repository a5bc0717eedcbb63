using System;
using System.IO;
using System.Threading;

namespace PaddyDotNet.Tests
{
    /// <summary>
    /// Collects what the MIDI and keypad stand-ins print on standard output until disposed.
    /// </summary>
    sealed class StandardOutput : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _writer;

        public StandardOutput()
        {
            _writer = TextWriter.Synchronized(_output);
            Console.SetOut(_writer);
        }

        public string Text
        {
            get
            {
                lock (_writer)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// Waits up to five seconds for the condition, and answers it.
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }
}
