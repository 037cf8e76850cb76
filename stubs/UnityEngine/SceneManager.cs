// Stand-in of UnityEngine.SceneManagement: there are no scene files; loading a scene records it as
// the active one and completes at once.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        static string s_Active = "";

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            s_Active = System.IO.Path.GetFileNameWithoutExtension(sceneName);
            return new AsyncOperation();
        }
    }

    public struct Scene
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name { get { return m_Name ?? ""; } }
        public bool IsValid() { return !string.IsNullOrEmpty(m_Name); }
    }
}
