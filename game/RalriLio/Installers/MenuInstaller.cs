/*
 * Menu bindings; it currently registers nothing into the builder.
 */
using RalriLio.Common.Installers;
using VContainer;

namespace RalriLio.Installers
{
    internal class MenuInstaller : IContainerInstaller
    {
        public void InstallBindings(IContainerBuilder builder)
        {
        }
    }
}
