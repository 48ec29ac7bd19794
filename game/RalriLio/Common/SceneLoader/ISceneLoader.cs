/*
 * Contract for switching to a scene given by name.
 */
namespace RalriLio.Common.SceneLoader
{
    public interface ISceneLoader
    {
        void LoadScene(string sceneName);
    }
}
