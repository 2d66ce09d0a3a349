namespace ProjectArchiveSvc
{
    /// <summary>
    /// Keeps one drive's scope channels.
    /// </summary>
    public interface IScopeChannelManager
    {
    }
}
