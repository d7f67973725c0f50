// Stand-in for Unity's UnityEngine.SceneManagement: the game imports the namespace and uses nothing from it.
namespace UnityEngine.SceneManagement;

internal static class Placeholder { }
