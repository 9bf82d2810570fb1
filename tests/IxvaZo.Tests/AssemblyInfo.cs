using Xunit;

// The database, the caches and the app's session are process-wide statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
