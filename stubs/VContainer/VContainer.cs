// Stand-in for VContainer (hadashiA's DI library): registrations, [Inject], and the container that resolves them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VContainer
{
    public enum Lifetime
    {
        Transient,
        Singleton,
        Scoped
    }

    /// <summary>
    /// Only constructors and fields take the attribute here, and Inject sets fields only;
    /// VContainer's attribute also marks methods and properties, and its injector calls or sets
    /// those too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class InjectAttribute : Attribute
    {
    }

    public class VContainerException : Exception
    {
        public VContainerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Only Resolve&lt;T&gt; is declared here; VContainer's resolver declares Resolve(Type) and
    /// Inject, and supplies Resolve&lt;T&gt; as an extension method.
    /// </summary>
    public interface IObjectResolver
    {
        T Resolve<T>();
    }

    public interface IContainerBuilder
    {
        RegistrationBuilder RegisterInstance<T>(T instance);

        RegistrationBuilder Register<T>(Lifetime lifetime);

        RegistrationBuilder Register<TInterface, TImplement>(Lifetime lifetime) where TImplement : TInterface;

        // VContainer.Unity extensions in the real library.
        RegistrationBuilder RegisterComponentInHierarchy<T>() where T : Component;

        RegistrationBuilder RegisterEntryPoint<T>();
    }

    public sealed class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly List<Type> InterfaceTypes = new();
        internal bool HasInstance;
        internal object Instance;
        internal Func<object> FindComponent;
        internal bool IsEntryPoint;

        internal RegistrationBuilder(Type implementationType, Lifetime lifetime)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
        }

        public RegistrationBuilder AsImplementedInterfaces()
        {
            InterfaceTypes.AddRange(ImplementationType.GetInterfaces());
            return this;
        }

        internal RegistrationBuilder As(Type type)
        {
            InterfaceTypes.Add(type);
            return this;
        }

        // Like VContainer: the implementation type itself only when no service type was named.
        internal IEnumerable<Type> ServiceTypes => InterfaceTypes.Count > 0 ? InterfaceTypes : new[] { ImplementationType };
    }

    internal sealed class ContainerBuilder : IContainerBuilder
    {
        private readonly GameObject _origin;
        private readonly List<RegistrationBuilder> _registrations = new();

        public ContainerBuilder(GameObject origin)
        {
            _origin = origin;
        }

        public RegistrationBuilder RegisterInstance<T>(T instance)
        {
            var registration = new RegistrationBuilder(instance?.GetType() ?? typeof(T), Lifetime.Singleton)
            {
                HasInstance = true,
                Instance = instance
            };
            return Add(registration.As(typeof(T)));
        }

        public RegistrationBuilder Register<T>(Lifetime lifetime)
        {
            return Add(new RegistrationBuilder(typeof(T), lifetime));
        }

        public RegistrationBuilder Register<TInterface, TImplement>(Lifetime lifetime) where TImplement : TInterface
        {
            return Add(new RegistrationBuilder(typeof(TImplement), lifetime).As(typeof(TInterface)));
        }

        public RegistrationBuilder RegisterComponentInHierarchy<T>() where T : Component
        {
            GameObject origin = _origin;
            var registration = new RegistrationBuilder(typeof(T), Lifetime.Scoped)
            {
                FindComponent = () =>
                {
                    // The scope's scene, inactive objects included, as VContainer searches it.
                    T found = UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
                        .FirstOrDefault(component => component.gameObject.scene == origin.scene);
                    return found != null
                        ? found
                        : throw new VContainerException($"Component {typeof(T)} is not in the scene {origin.scene.name}");
                }
            };
            return Add(registration);
        }

        public RegistrationBuilder RegisterEntryPoint<T>()
        {
            RegistrationBuilder registration = Register<T>(Lifetime.Singleton).AsImplementedInterfaces();
            registration.IsEntryPoint = true;
            return registration;
        }

        public Container Build()
        {
            return new Container(_registrations);
        }

        public void Activate(Container container)
        {
            foreach (RegistrationBuilder registration in _registrations)
            {
                if (registration.FindComponent != null)
                {
                    container.Resolve(registration);
                }
            }

            // Entry points are created at build in registration order, then initialized in the same order.
            var entryPoints = _registrations.Where(r => r.IsEntryPoint).Select(container.Resolve).ToList();
            // Only IInitializable is dispatched here, synchronously during Activate; VContainer
            // also drives IStartable, ITickable and its other entry-point interfaces.
            foreach (object entryPoint in entryPoints)
            {
                (entryPoint as VContainer.Unity.IInitializable)?.Initialize();
            }
        }

        private RegistrationBuilder Add(RegistrationBuilder registration)
        {
            _registrations.Add(registration);
            return registration;
        }
    }

    internal sealed class Container : IObjectResolver, IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private readonly Dictionary<Type, RegistrationBuilder> _services = new();
        private readonly Dictionary<RegistrationBuilder, object> _shared = new();
        private readonly HashSet<RegistrationBuilder> _resolving = new();
        private readonly List<IDisposable> _disposables = new();

        public Container(IEnumerable<RegistrationBuilder> registrations)
        {
            foreach (RegistrationBuilder registration in registrations)
            {
                foreach (Type serviceType in registration.ServiceTypes)
                {
                    _services[serviceType] = registration;
                }
            }
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return _services.TryGetValue(type, out RegistrationBuilder registration)
                ? Resolve(registration)
                : throw new VContainerException($"No such registration of type: {type}");
        }

        public object Resolve(RegistrationBuilder registration)
        {
            if (registration.HasInstance)
            {
                return registration.Instance;
            }

            if (_shared.TryGetValue(registration, out object shared))
            {
                return shared;
            }

            if (!_resolving.Add(registration))
            {
                throw new VContainerException($"Circular dependency detected! type: {registration.ImplementationType}");
            }

            object instance;
            try
            {
                instance = registration.FindComponent != null
                    ? registration.FindComponent()
                    : Construct(registration.ImplementationType);
                Inject(instance);
            }
            finally
            {
                _resolving.Remove(registration);
            }

            if (registration.Lifetime != Lifetime.Transient)
            {
                _shared[registration] = instance;
                if (registration.FindComponent == null && instance is IDisposable disposable)
                {
                    _disposables.Add(disposable);
                }
            }

            return instance;
        }

        public void Inject(object instance)
        {
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Members))
                {
                    if (field.IsDefined(typeof(InjectAttribute)))
                    {
                        field.SetValue(instance, Resolve(field.FieldType));
                    }
                }
            }
        }

        public void Dispose()
        {
            // Last created, first disposed.
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                _disposables[i].Dispose();
            }

            _disposables.Clear();
            _shared.Clear();
        }

        private object Construct(Type type)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ConstructorInfo constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                ?? constructors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new VContainerException($"Type does not have an injectable constructor: {type}");
            object[] arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }
}
