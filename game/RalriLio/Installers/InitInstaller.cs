/*
 * Registers SceneLayerManager as the single shared ISceneLayerManager for the project scope.
 */
using RalriLio.Common.Installers;
using RalriLio.Common.UI;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Installers
{
    public class InitInstaller : IContainerInstaller
    {
        public void InstallBindings(IContainerBuilder builder)
        {
            builder.Register<ISceneLayerManager, SceneLayerManager>(Lifetime.Singleton);
        }
    }
}
