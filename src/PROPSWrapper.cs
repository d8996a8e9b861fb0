/*
 * Loads the native PROPS library in the constructor and keeps its handle until the object is
 * disposed or finalized. Both release paths free the handle only when it is non-null and then
 * clear it, so FreeLibrary runs at most once per instance, and a null handle leaves nothing to
 * release.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class PROPSWrapper : IDisposable
    {
        private unsafe HINSTANCE__* _handle;

        public unsafe PROPSWrapper()
        {
            this._handle = NativeMethods.LoadLibrary("PROPS");
        }

        ~PROPSWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void FreePROPSLibrary()
        {
            HINSTANCE__* handle = this._handle;
            if (handle != null)
            {
                NativeMethods.FreeLibrary(handle);
                this._handle = null;
            }
        }

        /// <summary>
        /// Does the same as FreePROPSLibrary. This is the variant reached from the finalizer
        /// through Dispose(false).
        /// </summary>
        private unsafe void FinalizePROPSLibrary()
        {
            HINSTANCE__* handle = this._handle;
            if (handle != null)
            {
                NativeMethods.FreeLibrary(handle);
                this._handle = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreePROPSLibrary();
            }
            else
            {
                this.FinalizePROPSLibrary();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
