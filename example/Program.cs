// The host's part, in short: runs each engine wrapper with a monitor that prints its progress, calls
// the engine functions with the numbers given on the command line, prints the tube layouts, stops one
// run from its monitor, and holds each support library for a moment.
using System;
using System.IO;
using System.Linq;
using ATVInterfacesVB;
using UnmanagedEngineWrapper;

// Any argument that is not a number makes double.Parse throw before an engine is created; with no
// arguments the input is an empty array.
object input = args.Select(double.Parse).ToArray();
// All seven engine wrappers go through the same sequence: run, engine function, layout, shutdown,
// release.
IEDREngine[] engines =
{
    new AspenAircooledEngineWrapper(), new AspenCoilWoundEngineWrapper(), new AspenFiredHeaterEngineWrapper(),
    new AspenPlateEngineWrapper(), new AspenPlateFinEngineWrapper(), new AspenShellTubeEngineWrapper(),
    new AspenSTMechEngineWrapper(),
};
foreach (IEDREngine engine in engines)
{
    string name = engine.GetType().Name;
    Console.Write($"{name}: progress");
    // Each progress report is printed on the same line, and the WriteLine after Execute ends that
    // line.
    engine.Execute(new PrintingMonitor());
    Console.WriteLine();
    // Only four wrapper types have EngineFunction, and the rest give null, which skips the print.
    // Going by EngineTests, the arguments 1.5 2.5 print 1, 1.5, 2.5.
    object answer = engine switch
    {
        AspenCoilWoundEngineWrapper coilWound => coilWound.EngineFunction(1, input),
        AspenFiredHeaterEngineWrapper firedHeater => firedHeater.EngineFunction(1, input),
        AspenPlateEngineWrapper plate => plate.EngineFunction(1, input),
        AspenPlateFinEngineWrapper plateFin => plateFin.EngineFunction(1, input),
        _ => null,
    };
    if (answer != null)
    {
        // ArrayToVariant builds its result as a double[], so the cast holds.
        Console.WriteLine($"  function 1 of ({string.Join(", ", args)}): {string.Join(", ", (double[]) answer)}");
    }
    // Going by EngineTests, this is null for all but the shell-tube and mech wrappers, and each
    // read builds a new copy.
    IEDRTubeLayout layout = engine.TubeLayout;
    Console.WriteLine(layout == null
        ? "  no tube layout"
        : $"  {layout.X.Length} tubes at " + string.Join(" ", layout.X.Zip(layout.Y, (x, y) => $"({x}, {y})")));
    // IEDREngine does not declare Dispose, so the wrapper is cast to reach it.
    engine.Shutdown();
    ((IDisposable) engine).Dispose();
}

using (var engine = new AspenShellTubeEngineWrapper())
{
    // Stop(1) runs inside the first progress report, so only 10% is printed and the layout holds a
    // single tube.
    var monitor = new PrintingMonitor { OnReport = () => engine.Stop(1) };
    Console.Write("AspenShellTubeEngineWrapper, stopped on its first report: progress");
    engine.Execute(monitor);
    Console.WriteLine($"; the run ended early with {engine.TubeLayout.X.Length} tube");
}

foreach (IDisposable library in new IDisposable[]
    { new ENSEAWrapper(), new METALSWrapper(), new PROPSWrapper(), new QCHEXWrapper(), new TEAMSWrapper() })
{
    // The file name comes from the type name, so ENSEAWrapper gives /libENSEA.so.
    string file = $"/lib{library.GetType().Name.Replace("Wrapper", "")}.so";
    // /proc/self/maps lists the files mapped into this process, so this check works only on Linux.
    bool held = File.ReadAllText("/proc/self/maps").Contains(file);
    library.Dispose();
    bool freed = !File.ReadAllText("/proc/self/maps").Contains(file);
    Console.WriteLine($"{library.GetType().Name}: held {file.TrimStart('/')}: {held}; freed on Dispose: {freed}");
}

class PrintingMonitor : IEDRMonitor
{
    public Action OnReport { get; set; }

    public void Progress(int percent)
    {
        Console.Write($" {percent}%");
        // The percent is written before the action runs, so it appears even when the action stops
        // the run.
        OnReport?.Invoke();
    }
}
