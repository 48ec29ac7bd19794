/*
 * Loads a scene by name in Single mode, which unloads every scene currently loaded.
 */
using UnityEngine.SceneManagement;

namespace RalriLio.Common.SceneLoader
{
    internal sealed class SceneLoaderService : ISceneLoader
    {
        public void LoadScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
    }
}
