using Axiom.Math;

namespace GameFramework.Movement
{
    /// <summary>
    /// A movement the path finder can test: whether a move of direction, taken in the given
    /// number of steps from position, can be made; position is moved along as far as it gets.
    /// </summary>
    interface IPathfindingMovement
    {
        bool Traversable(ref Vector3 position, Vector3 direction, int steps);
    }
}
