// Stand-in for the host program's interface assembly ATVInterfacesVB: only the members that
// UnmanagedEngineWrapper and its example use.
namespace ATVInterfacesVB
{
    /// <summary>
    /// A calculation engine that the host runs.
    /// </summary>
    public interface IEDREngine
    {
        void Execute(IEDRMonitor monitor);

        void Shutdown();

        void ShutdownFeature(int myFeature);

        void Stop(int myReason);

        IEDRTubeLayout TubeLayout { get; }
    }

    /// <summary>
    /// The host's monitor, through which an engine's progress reaches the caller.
    /// </summary>
    public interface IEDRMonitor
    {
        void Progress(int percent);
    }

    /// <summary>
    /// The tube centres of an engine's layout.
    /// </summary>
    public interface IEDRTubeLayout
    {
        double[] X { get; }

        double[] Y { get; }
    }
}
