/*
 * Keeps the native ENSEA library loaded for the lifetime of the object. The constructor loads it
 * by name, and disposal or finalization frees the handle. Both release paths check for a null
 * handle and clear it after FreeLibrary, so the library is freed at most once per instance, and a
 * null handle makes disposal do nothing.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class ENSEAWrapper : IDisposable
    {
        private unsafe HINSTANCE__* _handle;

        public unsafe ENSEAWrapper()
        {
            this._handle = NativeMethods.LoadLibrary("ENSEA");
        }

        ~ENSEAWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void FreeENSEALibrary()
        {
            HINSTANCE__* handle = this._handle;
            if (handle != null)
            {
                NativeMethods.FreeLibrary(handle);
                this._handle = null;
            }
        }

        /// <summary>
        /// Same steps as FreeENSEALibrary. This is the path the finalizer takes through
        /// Dispose(false).
        /// </summary>
        private unsafe void FinalizeENSEALibrary()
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
                this.FreeENSEALibrary();
            }
            else
            {
                this.FinalizeENSEALibrary();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
