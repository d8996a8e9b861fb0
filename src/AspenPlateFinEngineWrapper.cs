/*
 * Manages one native plate-fin engine object. The constructor creates it, and ReleaseEngine
 * deletes it and nulls the pointer when the wrapper is disposed or finalized. The IEDREngine
 * members forward to the plate-fin NativeMethods entry points with that pointer. EngineFunction
 * carries data both ways: the managed input goes into a native ArrayDataStore, the engine runs the
 * function chosen by Findex on it, and the store it returns comes back as a managed object.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using global::ATVInterfacesVB;

    public partial class AspenPlateFinEngineWrapper : IEDREngine, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared only by ReleaseEngine.
        /// </summary>
        private unsafe CPlateFinEngine* _engine;

        public unsafe AspenPlateFinEngineWrapper()
        {
            this._engine = NativeMethods.CreatePlateFinEngine();
        }

        /// <summary>
        /// Runs only if Dispose was skipped, and reaches ReleaseEngine through Dispose(false).
        /// </summary>
        ~AspenPlateFinEngineWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseEngine()
        {
            CPlateFinEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.DeletePlateFinEngine(engine);
                // Clearing the pointer makes later calls skip DeletePlateFinEngine, so the engine is freed
                // only once.
                this._engine = null;
            }
        }

        private void FinalizeEngine()
        {
            this.ReleaseEngine();
        }

        public virtual unsafe object EngineFunction(int Findex, object FInputData)
        {
            // Stays null if the native allocation of the eight-byte store returns null.
            ArrayDataStore* storePtr;
            ArrayDataStore* store = (ArrayDataStore*) NativeMethods.@new(8UL);
            // flag is true on both branches, so the finally block deletes the allocation only when
            // VariantToNetStorage throws.
            bool flag = false;
            try
            {
                if (store != null)
                {
                    storePtr = NativeMethods.VariantToNetStorage(store);
                    flag = true;
                }
                else
                {
                    storePtr = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                {
                    NativeMethods.delete(store, 8UL);
                }
            }
            // Fills the store from FInputData. A null storePtr is passed through when the
            // allocation failed.
            NativeMethods.ProcessInputValues(storePtr, FInputData);
            // The engine runs function Findex on the store. Its result pointer is read as an
            // ArrayDataStore* and converted into the returned object.
            return NativeMethods.ArrayToVariant((ArrayDataStore*) NativeMethods.PlateFinEngineFuncAccessor(this._engine, Findex, storePtr));
        }

        /// <summary>
        /// The ManagedMonitor is disposed once on each path: in the finally block on an exception,
        /// or after the try on success.
        /// </summary>
        public virtual unsafe void Execute(IEDRMonitor monitor)
        {
            ManagedMonitor managedMonitor = new ManagedMonitor(monitor);
            bool flag = false;
            try
            {
                NativeMethods.ExecutePlateFinEngine(this._engine);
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
            CPlateFinEngine* engine = this._engine;
            if (engine != null)
            {
                NativeMethods.ShutdownPlateFinEngine(engine);
            }
        }

        public virtual unsafe void ShutdownFeature(int myFeature)
        {
            NativeMethods.ShutdownFeaturePlateFinEngine(this._engine, myFeature);
        }

        public virtual unsafe void Stop(int myReason)
        {
            NativeMethods.StopPlateFinEngine(this._engine, myReason);
        }

        /// <summary>
        /// No tube layout is exposed for this engine, so the getter returns null.
        /// </summary>
        public virtual IEDRTubeLayout TubeLayout
        {
            get =>
                null;
        }

        /// <summary>
        /// Both branches end in ReleaseEngine, so the engine is deleted regardless of whether
        /// Dispose or the finalizer made the call.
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
            // Keeps the finalizer from running for an object that has already been released.
            GC.SuppressFinalize(this);
        }
    }
}
