/*
 * Registers SceneLoaderService as the single shared ISceneLoader for the project scope.
 */
using RalriLio.Common.Installers;
using RalriLio.Common.SceneLoader;
using VContainer;

namespace RalriLio.Installers
{
    internal class SceneLoaderInstaller : IContainerInstaller
    {
        public void InstallBindings(IContainerBuilder builder)
        {
            builder.Register<ISceneLoader, SceneLoaderService>(Lifetime.Singleton);
        }
    }
}
