// The tests share process-wide settings (AppSettings.DataFolder, AppLogger.LoggerFactory), so they
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
