namespace GameFramework
{
    /// <summary>
    /// Called when an object dies.
    /// </summary>
    delegate void OnDeathEvent();
}
