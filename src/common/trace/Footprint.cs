/*
 * Times a block of code for the trace: create it in a using statement, and its constructor logs
 * "Enter" with the caller's name and arguments, while Dispose logs "Exit" with the elapsed
 * milliseconds.
 */
using System;
using System.Diagnostics;

namespace com.sap.nw.nwbc.util.trace
{
    /// <summary>
    /// Logs "Enter" on creation and "Exit" with the elapsed time on Dispose.
    /// </summary>
    public sealed class Footprint<TAmbit> : IDisposable
    {
        private readonly string _method;
        private readonly Stopwatch _watch;

        public Footprint(object owner, params object[] args)
        {
            // Frame 1 is the method that constructs the Footprint; with an owner the name becomes
            // "Type.Method".
            _method = new StackFrame(1).GetMethod()?.Name;
            if (owner != null)
            {
                _method = owner.GetType().Name + "." + _method;
            }
            Log<TAmbit>.Verbose("Enter " + _method + " " + string.Join(" ", args ?? Array.Empty<object>()));
            _watch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            // The watch is never stopped, so a second Dispose logs a later, larger time.
            Log<TAmbit>.Verbose("Exit " + _method + " (" + _watch.ElapsedMilliseconds + " ms)");
        }
    }
}
