namespace GameFramework.AsyncUpdate
{
    /// <summary>
    /// A job the AsyncUpdateManager runs on its threads: AsyncUpdate is called with the time
    /// given until it returns true, then OnUpdateEnd runs on the main thread.
    /// </summary>
    interface IAsyncUpdate
    {
        bool AsyncUpdate(float time);
        void OnUpdateEnd();
    }
}
