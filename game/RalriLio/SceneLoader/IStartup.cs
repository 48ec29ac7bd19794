namespace RalriLio.SceneLoader
{
    /// <summary>Starts a scene's content once its scope is built.</summary>
    public interface IStartup
    {
        /// <summary>
        /// Invoked after the scene's scope is built; put start-up work here.
        /// </summary>
        void Startup();
    }
}
