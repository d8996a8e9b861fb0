namespace UnmanagedEngineWrapper
{
    using global::ATVInterfacesVB;

    /// <summary>
    /// A managed copy of an engine's tube layout.
    /// </summary>
    internal class ManagedTubeLayout : IEDRTubeLayout
    {
        public ManagedTubeLayout(double[] x, double[] y)
        {
            this.X = x;
            this.Y = y;
        }

        public double[] X { get; }

        public double[] Y { get; }
    }
}
