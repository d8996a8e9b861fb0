/*
 * Keeps the native QCHEX library loaded from construction until disposal or finalization. The
 * handle is freed only when non-null and is set to null right after, so both the explicit and
 * finalizer paths free the library at most once, and a null handle makes them do nothing.
 */
namespace UnmanagedEngineWrapper
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class QCHEXWrapper : IDisposable
    {
        private unsafe HINSTANCE__* _handle;

        public unsafe QCHEXWrapper()
        {
            this._handle = NativeMethods.LoadLibrary("QCHEX");
        }

        ~QCHEXWrapper()
        {
            this.Dispose(false);
        }

        private unsafe void FreeQCHEXLibrary()
        {
            HINSTANCE__* handle = this._handle;
            if (handle != null)
            {
                NativeMethods.FreeLibrary(handle);
                this._handle = null;
            }
        }

        /// <summary>
        /// Same logic as FreeQCHEXLibrary. This path runs when the finalizer calls Dispose(false).
        /// </summary>
        private unsafe void FinalizeQCHEXLibrary()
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
                this.FreeQCHEXLibrary();
            }
            else
            {
                this.FinalizeQCHEXLibrary();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
