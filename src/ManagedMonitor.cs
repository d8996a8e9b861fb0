namespace UnmanagedEngineWrapper
{
    using global::ATVInterfacesVB;
    using System;

    /// <summary>
    /// Joins the caller's monitor to a native run: while it lives, the engine side's progress reports
    /// on this thread reach monitor.Progress.
    /// </summary>
    internal class ManagedMonitor : IDisposable
    {
        // Held here so that the delegate outlives the native side's use of it.
        private readonly NativeMethods.ProgressCallback _callback;

        public ManagedMonitor(IEDRMonitor monitor)
        {
            this._callback = monitor.Progress;
            NativeMethods.RegisterMonitor(this._callback);
        }

        void IDisposable.Dispose()
        {
            NativeMethods.UnregisterMonitor();
        }
    }
}
