using Xunit;

// The ZBus timing (reply within 25 ms) is kept best with one master/slave pair on the line at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
