using RalriLio.Common.Installers;
using RalriLio.Common.UI;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Installers
{
    public class InitInstaller : IContainerInstaller
    {
        public void InstallBindings(IContainerBuilder container)
        {
            container.Register<ISceneLayerManager, SceneLayerManager>(Lifetime.Singleton);
        }
    }
}
