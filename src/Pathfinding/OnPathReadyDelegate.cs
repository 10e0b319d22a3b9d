namespace GameFramework.Pathfinding
{
    /// <summary>
    /// Called with the finished path when a path request has been solved.
    /// </summary>
    delegate void OnPathReadyDelegate(Path path);
}
