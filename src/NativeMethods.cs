/*
 * Declares the opaque native engine types, the entry points of the NativeEngines library and the
 * helpers that move data between managed code and native memory. Each engine has the same group of
 * calls: Create, Execute, Shutdown, ShutdownFeature, Stop and Delete. Four engines also take an
 * ArrayDataStore through a FuncAccessor, and two return a tube layout. A store lives in this
 * order: @new(8) allocates it, VariantToNetStorage empties it, ProcessInputValues fills it with
 * the input, the accessor is handed it, and ArrayToVariant copies the values out and frees both
 * the block and the store. Progress travels the other way, through the callback given to
 * RegisterMonitor.
 */
namespace UnmanagedEngineWrapper
{
    using global::ATVInterfacesVB;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    // The native engines, opaque to the wrappers.
    public struct CAcolEngine { }
    public struct CCoilWoundEngine { }
    public struct CFireEngine { }
    public struct CPlateEngine { }
    public struct CPlateFinEngine { }
    public struct CTascEngine { }
    public struct CTeamsEngine { }

    /// <summary>
    /// A loaded native library.
    /// </summary>
    public struct HINSTANCE__ { }

    /// <summary>
    /// The native tube layout: the tube count and the tube centres.
    /// </summary>
    public unsafe struct CTubeLayout
    {
        /// <summary>
        /// The number of entries that X and Y each point to.
        /// </summary>
        public int Count;
        /// <summary>
        /// Points to Count doubles in native memory, which TubeLayoutCreator copies out.
        /// </summary>
        public double* X;
        public double* Y;
    }

    /// <summary>
    /// The native store of an engine function's values: one pointer to a block that holds the value
    /// count, then the values as doubles.
    /// </summary>
    public unsafe struct ArrayDataStore
    {
        /// <summary>
        /// Slot 0 holds the count as a long and the values follow as doubles; both are 8 bytes, so
        /// Block + 1 is the first value. For example, the values {7, 1.5} take three slots: 2, 7,
        /// 1.5.
        /// </summary>
        public long* Block;
    }

    /// <summary>
    /// The native engines' calls and the marshaling between them and the wrappers.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// The runtime's DllImport probing resolves this bare name, trying platform forms such as
        /// libNativeEngines.so on Linux.
        /// </summary>
        private const string Engines = "NativeEngines";

        /// <summary>
        /// Cdecl matches the calling convention the native side uses to call the pointer. The
        /// pointer the runtime makes from this delegate is valid only while the delegate stays
        /// reachable.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void ProgressCallback(int percent);

        /// <summary>
        /// The runtime marshals the delegate to a function pointer for each call, so the managed
        /// caller must keep the delegate alive until UnregisterMonitor runs.
        /// </summary>
        [DllImport(Engines)] internal static extern void RegisterMonitor(ProgressCallback callback);
        [DllImport(Engines)] internal static extern void UnregisterMonitor();

        /// <summary>
        /// Create's pointer is passed to every other call in its group, so Delete should come after
        /// the group's last use of it.
        /// </summary>
        [DllImport(Engines)] internal static extern CAcolEngine* CreateAcol();
        [DllImport(Engines)] internal static extern void DeleteAcol(CAcolEngine* engine);
        [DllImport(Engines)] internal static extern void ExecuteAcol(CAcolEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownAcol(CAcolEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeatureAcol(CAcolEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopAcol(CAcolEngine* engine, int reason);

        [DllImport(Engines)] internal static extern CCoilWoundEngine* CreateCoilWoundEngine();
        [DllImport(Engines)] internal static extern void DeleteCoilWoundEngine(CCoilWoundEngine* engine);
        [DllImport(Engines)] internal static extern void ExecuteCoilWoundEngine(CCoilWoundEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownCoilWoundEngine(CCoilWoundEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeatureCoilWoundEngine(CCoilWoundEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopCoilWoundEngine(CCoilWoundEngine* engine, int reason);
        /// <summary>
        /// The store is passed by pointer, so the block the native side sees is the one
        /// ProcessInputValues filled.
        /// </summary>
        [DllImport(Engines)] internal static extern void* CoilWoundEngineFuncAccessor(CCoilWoundEngine* engine, int index, ArrayDataStore* store);

        [DllImport(Engines)] internal static extern CFireEngine* CreateFiredHeaterEngine();
        [DllImport(Engines)] internal static extern void DeleteFiredHeaterEngine(CFireEngine* engine);
        [DllImport(Engines)] internal static extern void ExecuteFiredHeaterEngine(CFireEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFiredHeaterEngine(CFireEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeatureFiredHeaterEngine(CFireEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopFiredHeaterEngine(CFireEngine* engine, int reason);
        [DllImport(Engines)] internal static extern void* FiredHeaterEngineFuncAccessor(CFireEngine* engine, int index, ArrayDataStore* store);

        [DllImport(Engines)] internal static extern CPlateEngine* CreatePlateEngine();
        [DllImport(Engines)] internal static extern void DeletePlateEngine(CPlateEngine* engine);
        [DllImport(Engines)] internal static extern void ExecutePlateEngine(CPlateEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownPlateEngine(CPlateEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeaturePlateEngine(CPlateEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopPlateEngine(CPlateEngine* engine, int reason);
        [DllImport(Engines)] internal static extern void* PlateEngineFuncAccessor(CPlateEngine* engine, int index, ArrayDataStore* store);

        [DllImport(Engines)] internal static extern CPlateFinEngine* CreatePlateFinEngine();
        [DllImport(Engines)] internal static extern void DeletePlateFinEngine(CPlateFinEngine* engine);
        [DllImport(Engines)] internal static extern void ExecutePlateFinEngine(CPlateFinEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownPlateFinEngine(CPlateFinEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeaturePlateFinEngine(CPlateFinEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopPlateFinEngine(CPlateFinEngine* engine, int reason);
        [DllImport(Engines)] internal static extern void* PlateFinEngineFuncAccessor(CPlateFinEngine* engine, int index, ArrayDataStore* store);

        [DllImport(Engines)] internal static extern CTascEngine* CreateTASCEngine();
        [DllImport(Engines)] internal static extern void DeleteTASCEngine(CTascEngine* engine);
        [DllImport(Engines)] internal static extern void ExecuteTASCEngine(CTascEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownTASCEngine(CTascEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeatureTASCEngine(CTascEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopTASCEngine(CTascEngine* engine, int reason);
        /// <summary>
        /// The result is untyped; TubeLayoutCreator takes a CTubeLayout*, so the pointer has to be
        /// cast before it can be read.
        /// </summary>
        [DllImport(Engines)] internal static extern void* GetTubeLayoutTASCEngine(CTascEngine* engine);

        [DllImport(Engines)] internal static extern CTeamsEngine* CreateTeamsEngine();
        [DllImport(Engines)] internal static extern void DeleteTeamsEngine(CTeamsEngine* engine);
        [DllImport(Engines)] internal static extern void ExecuteTeamsEngine(CTeamsEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownTeamsEngine(CTeamsEngine* engine);
        [DllImport(Engines)] internal static extern void ShutdownFeatureTeamsEngine(CTeamsEngine* engine, int feature);
        [DllImport(Engines)] internal static extern void StopTeamsEngine(CTeamsEngine* engine, int reason);
        [DllImport(Engines)] internal static extern void* GetTubeLayoutTeamsEngine(CTeamsEngine* engine);

        /// <summary>
        /// Loads the named library from beside this assembly; null when it can't be loaded.
        /// </summary>
        internal static HINSTANCE__* LoadLibrary(string name)
        {
            // Searches only the assembly's directory. On failure the handle stays IntPtr.Zero, so
            // the cast yields a null pointer.
            NativeLibrary.TryLoad(name, typeof(NativeMethods).Assembly, DllImportSearchPath.AssemblyDirectory, out IntPtr handle);
            return (HINSTANCE__*) handle;
        }

        internal static void FreeLibrary(HINSTANCE__* handle)
        {
            // Each successful load counts once with the OS loader, so the library is unmapped only
            // after the last handle to it is freed.
            NativeLibrary.Free((IntPtr) handle);
        }

        internal static void* @new(ulong size)
        {
            // The memory is on the native heap and is not tracked by the GC, so each block must
            // reach delete or NativeMemory.Free.
            return NativeMemory.Alloc((nuint) size);
        }

        internal static void delete(void* pointer, ulong size)
        {
            // NativeMemory.Free needs only the pointer, so the size argument plays no part.
            NativeMemory.Free(pointer);
        }

        /// <summary>
        /// Makes an empty store in place.
        /// </summary>
        internal static ArrayDataStore* VariantToNetStorage(ArrayDataStore* store)
        {
            // A single slot holds the count, so the count can be read even before any values are
            // added.
            store->Block = (long*) NativeMemory.Alloc(sizeof(long));
            store->Block[0] = 0;
            return store;
        }

        /// <summary>
        /// Puts the input into the store as doubles, in order: null gives no values, a single
        /// number one value, an array of numbers its values.
        /// </summary>
        internal static void ProcessInputValues(ArrayDataStore* store, object input)
        {
            double[] values = input switch
            {
                null => Array.Empty<double>(),
                Array array => array.Cast<object>().Select(Convert.ToDouble).ToArray(),
                _ => new[] { Convert.ToDouble(input) },
            };
            // Realloc may move the block, so Block is reassigned here. For two values it grows to
            // 3 × 8 = 24 bytes, one slot for the count and one for each value.
            store->Block = (long*) NativeMemory.Realloc(store->Block, (nuint) ((values.Length + 1) * sizeof(double)));
            store->Block[0] = values.Length;
            // Views slots 1 to n as doubles and copies the values there in input order.
            values.CopyTo(new Span<double>(store->Block + 1, values.Length));
        }

        /// <summary>
        /// Returns the store's values as a double[] and frees the store and its values.
        /// </summary>
        internal static object ArrayToVariant(ArrayDataStore* store)
        {
            // Reads the count from slot 0 and copies that many doubles that follow it.
            double[] values = new Span<double>(store->Block + 1, (int) store->Block[0]).ToArray();
            NativeMemory.Free(store->Block);
            // Frees the store itself, so the store must have come from @new; after this call the
            // caller's pointer no longer points to valid memory.
            delete(store, 8UL);
            return values;
        }

        /// <summary>
        /// Builds a new managed layout holding a copy of the native layout's tube centres.
        /// </summary>
        internal static IEDRTubeLayout TubeLayoutCreator(CTubeLayout* layout)
        {
            // The layout is copied, so the managed result does not depend on native memory. Each
            // call gives a new object, and a Count of 0 gives empty arrays.
            return new ManagedTubeLayout(
                new Span<double>(layout->X, layout->Count).ToArray(),
                new Span<double>(layout->Y, layout->Count).ToArray());
        }
    }
}
