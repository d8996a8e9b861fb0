/*
 * Wraps one native shell-and-tube engine object for the IEDREngine interface. The constructor
 * creates the engine, and ReleaseEngine deletes it once and clears the pointer on Dispose or
 * finalization. The run-control members forward the pointer to the matching NativeMethods
 * functions, with Execute holding a ManagedMonitor for the length of the run. TubeLayout fetches
 * the engine's native tube layout and converts it into a managed IEDRTubeLayout.
 */
namespace UnmanagedEngineWrapper
{
    using global::ATVInterfacesVB;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class AspenShellTubeEngineWrapper : IEDREngine, IDisposable
    {
        /// <summary>
        /// Set by the constructor and set to null only by ReleaseEngine.
        /// </summary>
        private unsafe CTascEngine* _engine;

        public unsafe AspenShellTubeEngineWrapper()
        {
            this._engine = NativeMethods.CreateTASCEngine();
        }

        /// <summary>
        /// Reached only if Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~AspenShellTubeEngineWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseEngine()
        {
            CTascEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.DeleteTASCEngine(engine);
                // Clearing the pointer makes later calls skip DeleteTASCEngine, so the engine is freed
                // only once.
                this._engine = null;
            }
        }

        private void FinalizeEngine()
        {
            this.ReleaseEngine();
        }

        /// <summary>
        /// The monitor wrapper is disposed in the finally block when ExecuteTASCEngine throws, and
        /// after the try when it returns. Either way it is disposed exactly once.
        /// </summary>
        public virtual unsafe void Execute(IEDRMonitor monitor)
        {
            ManagedMonitor managedMonitor = new ManagedMonitor(monitor);
            bool flag = false;
            try
            {
                NativeMethods.ExecuteTASCEngine(this._engine);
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
            CTascEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.ShutdownTASCEngine(engine);
            }
        }

        public virtual unsafe void ShutdownFeature(int myFeature)
        {
            NativeMethods.ShutdownFeatureTASCEngine(this._engine, myFeature);
        }

        public virtual unsafe void Stop(int myReason)
        {
            NativeMethods.StopTASCEngine(this._engine, myReason);
        }

        /// <summary>
        /// Every read asks the engine for its layout pointer again and hands it to
        /// TubeLayoutCreator to produce the managed layout.
        /// </summary>
        public virtual unsafe IEDRTubeLayout TubeLayout
        {
            get =>
                NativeMethods.TubeLayoutCreator((CTubeLayout*) NativeMethods.GetTubeLayoutTASCEngine(this._engine));
        }

        /// <summary>
        /// Both branches reach ReleaseEngine, so the engine is deleted whether Dispose or the
        /// finalizer made the call.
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
            // Stops the finalizer from running after an explicit release.
            GC.SuppressFinalize(this);
        }
    }
}
