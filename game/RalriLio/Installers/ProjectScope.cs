/*
 * Builds the project-wide container by handing one builder to each installer in turn. The order is
 * scene loader, then menu, then init.
 */
using System.Collections.Generic;
using RalriLio.Common.Installers;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Installers
{
    public class ProjectScope : LifetimeScope
    {
        private IEnumerable<IContainerInstaller> GetInstallers()
        {
            yield return new SceneLoaderInstaller();
            yield return new MenuInstaller();
            yield return new InitInstaller();
        }

        protected override void Configure(IContainerBuilder builder)
        {
            foreach (var installer in GetInstallers())
            {
                installer.InstallBindings(builder);
            }
        }
    }
}
