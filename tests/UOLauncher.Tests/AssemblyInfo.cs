// Tests set process-wide environment variables (HOME, XDG_CONFIG_HOME, PATH), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
