namespace BackgroundLoading
{
    /// <summary>
    /// default(LoadState) is NotLoaded; LoadBatch assigns it on timeout.
    /// </summary>
    internal enum LoadState
    {
        NotLoaded,
        Loaded,
        Disabled,
        Skipped,
        Failed
    }
}
