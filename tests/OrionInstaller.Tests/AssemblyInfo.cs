using Xunit;

// The tests share process-wide state: the improvement client's instance, the Windows Installer
// stand-in's UI handler and the registry store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
