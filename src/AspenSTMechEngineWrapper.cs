/*
 * Wraps one native mechanical-design engine object behind IEDREngine. The constructor creates it,
 * and ReleaseEngine deletes it once. Execute, Shutdown, ShutdownFeature and Stop pass the stored
 * pointer to the matching NativeMethods calls, and Execute keeps a ManagedMonitor alive during the
 * run. Unlike the exchanger wrappers that return null, TubeLayout asks the native engine for its
 * layout and wraps it for managed callers.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using global::ATVInterfacesVB;

    public partial class AspenSTMechEngineWrapper : IEDREngine, IDisposable
    {
        /// <summary>
        /// Set by the constructor and set to null only by ReleaseEngine.
        /// </summary>
        private unsafe CTeamsEngine* _engine;

        public unsafe AspenSTMechEngineWrapper()
        {
            this._engine = NativeMethods.CreateTeamsEngine();
        }

        /// <summary>
        /// Runs only when Dispose was never called, and releases the engine through Dispose(false).
        /// </summary>
        ~AspenSTMechEngineWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseEngine()
        {
            CTeamsEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.DeleteTeamsEngine(engine);
                // Clearing the pointer makes later calls skip DeleteTeamsEngine, so the engine is freed
                // only once.
                this._engine = null;
            }
        }

        private void FinalizeEngine()
        {
            this.ReleaseEngine();
        }

        /// <summary>
        /// If ExecuteTeamsEngine throws, flag stays false and the finally block disposes the
        /// monitor wrapper. On success it is disposed after the try, so it is never disposed twice.
        /// </summary>
        public virtual unsafe void Execute(IEDRMonitor monitor)
        {
            ManagedMonitor managedMonitor = new ManagedMonitor(monitor);
            bool flag = false;
            try
            {
                NativeMethods.ExecuteTeamsEngine(this._engine);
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
            CTeamsEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.ShutdownTeamsEngine(engine);
            }
        }

        public virtual unsafe void ShutdownFeature(int myFeature)
        {
            NativeMethods.ShutdownFeatureTeamsEngine(this._engine, myFeature);
        }

        public virtual unsafe void Stop(int myReason)
        {
            NativeMethods.StopTeamsEngine(this._engine, myReason);
        }

        /// <summary>
        /// Each read calls the native getter again and passes the layout pointer it returns to
        /// TubeLayoutCreator, which builds the returned IEDRTubeLayout.
        /// </summary>
        public virtual unsafe IEDRTubeLayout TubeLayout
        {
            get =>
                NativeMethods.TubeLayoutCreator((CTubeLayout*) NativeMethods.GetTubeLayoutTeamsEngine(this._engine));
        }

        /// <summary>
        /// Both branches end in ReleaseEngine, so the engine is deleted on the Dispose path and on
        /// the finalizer path alike.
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
            // Suppresses finalization once the engine has been released.
            GC.SuppressFinalize(this);
        }
    }
}
