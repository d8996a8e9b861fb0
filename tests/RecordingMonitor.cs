using System;
using System.Collections.Generic;
using ATVInterfacesVB;

namespace UnmanagedEngineWrapper.Tests
{
    /// <summary>
    /// A host's monitor that records each progress report and can act on it.
    /// </summary>
    internal class RecordingMonitor : IEDRMonitor
    {
        public List<int> Reports { get; } = new List<int>();

        public Action OnReport { get; set; }

        public void Progress(int percent)
        {
            Reports.Add(percent);
            OnReport?.Invoke();
        }
    }
}
