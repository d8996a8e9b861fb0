/*
 * Owns one native air-cooled engine object and forwards the IEDREngine calls to NativeMethods
 * entry points using that pointer. The constructor creates the object, and Dispose or the
 * finalizer deletes it. Execute wraps the caller's monitor in a ManagedMonitor that exists only
 * while the native run is in progress. The only state the members share is _engine: ReleaseEngine
 * sets it to null after deleting the engine, Shutdown checks it for null, and ShutdownFeature and
 * Stop pass it on unchanged.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using global::ATVInterfacesVB;

    public partial class AspenAircooledEngineWrapper : IEDREngine, IDisposable
    {
        /// <summary>
        /// Set by the constructor and set to null only by ReleaseEngine.
        /// </summary>
        private unsafe CAcolEngine* _engine;

        public unsafe AspenAircooledEngineWrapper()
        {
            this._engine = NativeMethods.CreateAcol();
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// still reaches ReleaseEngine through Dispose(false).
        /// </summary>
        ~AspenAircooledEngineWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseEngine()
        {
            CAcolEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.DeleteAcol(engine);
                // Clearing the pointer makes later calls skip DeleteAcol, so the engine is freed
                // only once.
                this._engine = null;
            }
        }

        private void FinalizeEngine()
        {
            this.ReleaseEngine();
        }

        /// <summary>
        /// The monitor wrapper is disposed once on each path. If ExecuteAcol throws, flag is still
        /// false and the finally block disposes it. If the run completes, the call after the try
        /// disposes it.
        /// </summary>
        public virtual unsafe void Execute(IEDRMonitor monitor)
        {
            ManagedMonitor managedMonitor = new ManagedMonitor(monitor);
            bool flag = false;
            try
            {
                NativeMethods.ExecuteAcol(this._engine);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    ((IDisposable) managedMonitor).Dispose();
                }
            }
            ((IDisposable) managedMonitor).Dispose();
        }

        public virtual unsafe void Shutdown()
        {
            CAcolEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.ShutdownAcol(engine);
            }
        }

        public virtual unsafe void ShutdownFeature(int myFeature)
        {
            NativeMethods.ShutdownFeatureAcol(this._engine, myFeature);
        }

        public virtual unsafe void Stop(int myReason)
        {
            NativeMethods.StopAcol(this._engine, myReason);
        }

        /// <summary>
        /// This engine exposes no tube layout, so the getter always returns null.
        /// </summary>
        public virtual IEDRTubeLayout TubeLayout
        {
            get =>
                null;
        }

        /// <summary>
        /// Both branches end in ReleaseEngine, so the native engine is deleted whether the call
        /// comes from Dispose or from the finalizer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseEngine();
            }
            else
            {
                this.FinalizeEngine();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running again for an object whose engine has already been
            // released.
            GC.SuppressFinalize(this);
        }
    }
}
