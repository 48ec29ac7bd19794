/*
 * Contract for code that adds registrations to a VContainer container builder.
 */
using VContainer;

namespace RalriLio.Common.Installers
{
    public interface IContainerInstaller
    {
        void InstallBindings(IContainerBuilder builder);
    }
}
