// The app runs on one MAUI Application, Shell and dispatcher per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
