/*
 * xUnit tests drive each engine wrapper through IEDREngine. They check the progress reports, a
 * stop made from inside the monitor, a repeated Dispose, the values EngineFunction returns and the
 * tube layouts. Each test creates its own wrapper through Activator and releases it through
 * IDisposable.
 */
using System;
using System.Linq;
using ATVInterfacesVB;
using Xunit;

namespace UnmanagedEngineWrapper.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// All seven wrappers; the next list holds the four that have EngineFunction.
        /// </summary>
        public static TheoryData<Type> Engines => new TheoryData<Type>
        {
            typeof(AspenAircooledEngineWrapper), typeof(AspenCoilWoundEngineWrapper),
            typeof(AspenFiredHeaterEngineWrapper), typeof(AspenPlateEngineWrapper),
            typeof(AspenPlateFinEngineWrapper), typeof(AspenShellTubeEngineWrapper),
            typeof(AspenSTMechEngineWrapper),
        };

        public static TheoryData<Type> EnginesWithFunctions => new TheoryData<Type>
        {
            typeof(AspenCoilWoundEngineWrapper), typeof(AspenFiredHeaterEngineWrapper),
            typeof(AspenPlateEngineWrapper), typeof(AspenPlateFinEngineWrapper),
        };

        /// <summary>
        /// Needs a public parameterless constructor on each type.
        /// </summary>
        private static IEDREngine Create(Type type) => (IEDREngine) Activator.CreateInstance(type);

        [Theory, MemberData(nameof(Engines))]
        public void ExecuteReportsEachStepToTheCallersMonitor(Type type)
        {
            using var engine = (IDisposable) Create(type);
            var monitor = new RecordingMonitor();

            ((IEDREngine) engine).Execute(monitor);

            // A full run reports ten steps: 10, 20, and so on up to 100.
            Assert.Equal(Enumerable.Range(1, 10).Select(step => step * 10), monitor.Reports);
        }

        [Theory, MemberData(nameof(Engines))]
        public void StopFromTheMonitorEndsTheRunAfterTheStepInProgress(Type type)
        {
            IEDREngine engine = Create(type);
            var monitor = new RecordingMonitor();
            // The closure captures engine, so Stop is called while Execute is still running inside
            // its first report.
            monitor.OnReport = () => engine.Stop(1);

            engine.Execute(monitor);

            // Stop takes effect only after the step in progress, so a single report of 10 is
            // recorded.
            Assert.Equal(new[] { 10 }, monitor.Reports);
            ((IDisposable) engine).Dispose();
        }

        [Theory, MemberData(nameof(Engines))]
        public void DisposeReleasesTheEngineOnce(Type type)
        {
            IEDREngine engine = Create(type);

            ((IDisposable) engine).Dispose();
            ((IDisposable) engine).Dispose();
            // There is no assert; the test passes if neither the second Dispose nor the Shutdown
            // after it throws.
            engine.Shutdown();
        }

        [Theory, MemberData(nameof(EnginesWithFunctions))]
        public void EngineFunctionAnswersWithTheIndexThenTheInput(Type type)
        {
            using dynamic engine = Activator.CreateInstance(type);

            // dynamic is used because EngineFunction is not on IEDREngine. The index 7 comes
            // first, followed by the inputs.
            Assert.Equal(new[] { 7, 1.5, 2.5 }, (double[]) engine.EngineFunction(7, new[] { 1.5, 2.5 }));
        }

        [Fact]
        public void EngineFunctionTakesNoInputASingleNumberOrAnArrayOfAnyNumbers()
        {
            using var engine = new AspenPlateEngineWrapper();

            // A null input gives only the index.
            Assert.Equal(new double[] { 7 }, engine.EngineFunction(7, null));
            Assert.Equal(new double[] { 7, 3 }, engine.EngineFunction(7, 3));
            // The int and the float in the object[] are converted by ProcessInputValues.
            Assert.Equal(new double[] { 7, 1, 2.5 }, engine.EngineFunction(7, new object[] { 1, 2.5f }));
        }

        [Theory]
        [InlineData(typeof(AspenShellTubeEngineWrapper))]
        [InlineData(typeof(AspenSTMechEngineWrapper))]
        public void TubeLayoutHoldsOneTubePerStepRun(Type type)
        {
            IEDREngine engine = Create(type);

            engine.Execute(new RecordingMonitor());
            IEDRTubeLayout layout = engine.TubeLayout;
            // Each read makes a new copy through TubeLayoutCreator, so two reads are never the
            // same object.
            Assert.NotSame(layout, engine.TubeLayout);
            // Ten steps leave ten distinct centre pairs.
            Assert.Equal(10, layout.X.Zip(layout.Y).Distinct().Count());

            var monitor = new RecordingMonitor();
            monitor.OnReport = () => engine.Stop(1);
            engine.Execute(monitor);
            // A second Execute on the same engine replaces the layout; stopped after one step, it
            // holds one tube.
            Assert.Single(engine.TubeLayout.X);

            engine.Shutdown();
            // After Shutdown the layout is empty, not null.
            Assert.Empty(engine.TubeLayout.X);
            ((IDisposable) engine).Dispose();
        }

        [Theory]
        [InlineData(typeof(AspenAircooledEngineWrapper))]
        [InlineData(typeof(AspenCoilWoundEngineWrapper))]
        [InlineData(typeof(AspenFiredHeaterEngineWrapper))]
        [InlineData(typeof(AspenPlateEngineWrapper))]
        [InlineData(typeof(AspenPlateFinEngineWrapper))]
        public void OtherEnginesHaveNoTubeLayout(Type type)
        {
            IEDREngine engine = Create(type);
            engine.Execute(new RecordingMonitor());

            Assert.Null(engine.TubeLayout);
            ((IDisposable) engine).Dispose();
        }
    }
}
