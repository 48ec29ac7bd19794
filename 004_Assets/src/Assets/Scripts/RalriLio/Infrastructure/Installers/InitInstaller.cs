using RalriLio.Common.Installers;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Installers
{
    public class InitInstaller : IContainerInstaller
    {
        public void InstallBindings(IContainerBuilder container)
        {
        }
    }
}
