// Stand-in for UnityEngine.SceneManagement: the active scene is the one the host loaded through EngineLoop.LoadScene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineLoop.ActiveSceneName };
    }
}
