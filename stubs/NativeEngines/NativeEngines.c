/* Stand-in for the native heat-exchanger calculation engines and native support libraries that
 * UnmanagedEngineWrapper drives; the real ones can't be had here. One plain model serves all seven
 * engine types: a run goes through ten steps and reports its progress after each to the callback
 * that ManagedMonitor registered; the shell-and-tube and mechanical engines lay out one tube per
 * step on a square pitch. The same source is also built as each support library (libENSEA.so and
 * the others), which the library wrappers only load and free. */
#include <stdlib.h>
#include <string.h>

#define STEPS 10
#define PITCH 25.0
#define TUBES_PER_ROW 4

typedef struct { int count; double *x, *y; } CTubeLayout;
/* block holds the value count, then the values. */
typedef struct { long long *block; } ArrayDataStore;
typedef struct {
    int lays_tubes, stopped;
    double x[STEPS], y[STEPS];
    CTubeLayout layout;
} Engine;

typedef void (*ProgressCallback)(int percent);
/* A run reports on the thread that runs it, to the monitor registered on that thread. */
static _Thread_local ProgressCallback progress;

void RegisterMonitor(ProgressCallback callback) { progress = callback; }
void UnregisterMonitor(void) { progress = NULL; }

static Engine *create(int lays_tubes)
{
    Engine *engine = calloc(1, sizeof(Engine));
    engine->lays_tubes = lays_tubes;
    engine->layout.x = engine->x;
    engine->layout.y = engine->y;
    return engine;
}

static void execute(Engine *engine)
{
    engine->stopped = 0;
    engine->layout.count = 0;
    for (int step = 0; step < STEPS && !engine->stopped; step++) {
        if (engine->lays_tubes) {
            engine->x[step] = (step % TUBES_PER_ROW) * PITCH;
            engine->y[step] = (step / TUBES_PER_ROW) * PITCH;
            engine->layout.count = step + 1;
        }
        if (progress)
            progress((step + 1) * 100 / STEPS);
    }
}

static void shutdown(Engine *engine)
{
    engine->stopped = 1;
    engine->layout.count = 0;
}

/* Answers in the store it was given: the function index, then the input values in their order. */
static ArrayDataStore *answer(int index, ArrayDataStore *store)
{
    long long count = store->block[0];
    store->block = realloc(store->block, (count + 2) * sizeof(double));
    double *values = (double *)(store->block + 1);
    memmove(values + 1, values, count * sizeof(double));
    values[0] = index;
    store->block[0] = count + 1;
    return store;
}

#define ENGINE(name, lays_tubes) \
    Engine *Create##name(void) { return create(lays_tubes); } \
    void Delete##name(Engine *engine) { free(engine); } \
    void Execute##name(Engine *engine) { execute(engine); } \
    void Shutdown##name(Engine *engine) { shutdown(engine); } \
    void ShutdownFeature##name(Engine *engine, int feature) { (void)engine; (void)feature; } \
    void Stop##name(Engine *engine, int reason) { (void)reason; engine->stopped = 1; }
#define TUBE_LAYOUT(name) \
    CTubeLayout *GetTubeLayout##name(Engine *engine) { return &engine->layout; }
#define ENGINE_FUNCTION(name) \
    ArrayDataStore *name##FuncAccessor(Engine *engine, int index, ArrayDataStore *store) \
    { (void)engine; return answer(index, store); }

ENGINE(Acol, 0)
ENGINE(CoilWoundEngine, 0) ENGINE_FUNCTION(CoilWoundEngine)
ENGINE(FiredHeaterEngine, 0) ENGINE_FUNCTION(FiredHeaterEngine)
ENGINE(PlateEngine, 0) ENGINE_FUNCTION(PlateEngine)
ENGINE(PlateFinEngine, 0) ENGINE_FUNCTION(PlateFinEngine)
ENGINE(TASCEngine, 1) TUBE_LAYOUT(TASCEngine)
ENGINE(TeamsEngine, 1) TUBE_LAYOUT(TeamsEngine)
