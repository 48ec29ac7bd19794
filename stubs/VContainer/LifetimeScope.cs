// Stand-in for VContainer.Unity (hadashiA's DI library): LifetimeScope builds a container in Awake, entry points.
using UnityEngine;

namespace VContainer.Unity
{
    public interface IInitializable
    {
        void Initialize();
    }

    public class LifetimeScope : MonoBehaviour
    {
        private Container _container;

        public IObjectResolver Container => _container;

        protected virtual void Awake()
        {
            // This stub always builds, with no parent scope, unlike VContainer's autoRun and
            // parentReference settings.
            var builder = new ContainerBuilder(gameObject);
            Configure(builder);
            _container = builder.Build();
            builder.Activate(_container);
        }

        protected virtual void OnDestroy()
        {
            _container?.Dispose();
            _container = null;
        }

        protected virtual void Configure(IContainerBuilder builder)
        {
        }
    }
}
