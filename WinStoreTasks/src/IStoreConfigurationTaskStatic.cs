namespace WinStoreTasks
{
    /// <summary>
    /// The static call of StoreConfigurationTask.
    /// </summary>
    public interface IStoreConfigurationTaskStatic
    {
        string GetUrlSegment();
    }
}
