/*
 * Checks that each library wrapper maps its shared library when it is constructed and unmaps it on
 * Dispose, reading /proc/self/maps, so the test runs only on Linux.
 */
using System;
using System.IO;
using Xunit;

namespace UnmanagedEngineWrapper.Tests
{
    public class LibraryWrapperTests
    {
        /// <summary>
        /// Matches "/lib" + name + ".so" anywhere in the map listing.
        /// </summary>
        private static bool IsMapped(string library) =>
            File.ReadAllText("/proc/self/maps").Contains("/lib" + library + ".so");

        [Theory]
        [InlineData(typeof(ENSEAWrapper), "ENSEA")]
        [InlineData(typeof(METALSWrapper), "METALS")]
        [InlineData(typeof(PROPSWrapper), "PROPS")]
        [InlineData(typeof(QCHEXWrapper), "QCHEX")]
        [InlineData(typeof(TEAMSWrapper), "TEAMS")]
        public void WrapperHoldsItsLibraryUntilDisposed(Type type, string library)
        {
            var wrapper = (IDisposable) Activator.CreateInstance(type);
            Assert.True(IsMapped(library));

            wrapper.Dispose();
            Assert.False(IsMapped(library));
            // A second Dispose must not throw.
            wrapper.Dispose();
        }
    }
}
