// Stand-in for the Unity engine (UnityEngine.AI), which can't be had here: navigation components,
// which only exist to be found, enabled or removed. There is no navigation mesh.
namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour { }
}
