// The registry folder and the pipe sockets' temp folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
