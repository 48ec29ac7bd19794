using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace RalriLio.Common.UI
{
	/// <summary>
	/// A layer of the scene that has its own sorting mechanism to separate different game world parts from each-other.
	/// </summary>
	public abstract class SceneLayer
	{
		/// <summary>
		/// A weak reference, so a layer never keeps its manager alive. Once the manager is gone,
		/// UpdateSortingOrder does nothing.
		/// </summary>
		private WeakReference<SceneLayerManager> _layerManager;


		/// <summary>
		/// Changes the sorting order of the UI object.
		/// </summary>
		/// <param name="index">
		/// The initial sorting order of the object.
		/// Useful for adding more sorting objects after:
		///     objectA.SortingOrder = SceneLayerManager.SetSortingOrder(index);
		///     objectB.SortingOrder = SceneLayerManager.SetSortingOrder(++index);
		///     objectC.SortingOrder = SceneLayerManager.SetSortingOrder(++index);
		/// </param>
		/// <returns>
		/// The last available sorting order after the method execution.
		/// </returns>
		public abstract int SetSortingOrder(int index);


		internal void Register(SceneLayerManager layerManager)
		{
			_layerManager = new WeakReference<SceneLayerManager>(layerManager);
		}

		internal void Unregister()
		{
			_layerManager = null;
		}

		/// <summary>
		/// Layers call this when their own range of sorting orders changes, so that every layer
		/// after them is renumbered.
		/// </summary>
		protected void UpdateSortingOrder()
		{
			if (_layerManager != null && _layerManager.TryGetTarget(out SceneLayerManager layerManager))
			{
				layerManager.UpdateSortingOrder();
			}
		}
	}

	internal sealed class SceneLayerManager : ISceneLayerManager, IDisposable
	{
		private const int DefaultCapacity = 16;

		private readonly struct LayerPair
		{
			public readonly SceneLayerIndex LayerIndex;
			public readonly SceneLayer Layer;

			public LayerPair(SceneLayerIndex layerIndex, SceneLayer layer)
			{
				LayerIndex = layerIndex;
				Layer = layer;
			}
		}

		private sealed class LayerPairComparer : IComparer<LayerPair>
		{
			public int Compare(LayerPair x, LayerPair y)
			{
				return x.LayerIndex.CompareTo(y.LayerIndex);
			}
		}

		private static readonly LayerPairComparer Comparer = new LayerPairComparer();

		private readonly List<LayerPair> _layers;


		public SceneLayerManager()
		{
			_layers = new List<LayerPair>(DefaultCapacity);
		}

		public void Dispose()
		{
			// Only layers that implement IDisposable are disposed, and the list is then emptied.
			if (_layers.Count > 0)
			{
				foreach (LayerPair layerPair in _layers)
				{
					if (layerPair.Layer is IDisposable disposableLayer)
					{
						disposableLayer.Dispose();
					}
				}
				_layers.Clear();
			}
		}


		public void RegisterLayer(SceneLayerIndex layerIndex, SceneLayer layer)
		{
			// A duplicate index throws, and the layer is neither added nor registered.
			if (TryGetLayer(layerIndex, out int layerPosition, out SceneLayer otherLayer))
			{
				throw new Exception($"Layer with index \"{layerIndex}\" is already registered.");
			}

			int previousLayerPosition = _layers.Count;
			_layers.Add(new LayerPair(layerIndex, layer));

			// Sort list by layer indices to provide an expected ordering for the sorting order assignment
			if (previousLayerPosition > 0)
			{
				SceneLayerIndex previousLayerIndex = _layers[previousLayerPosition - 1].LayerIndex;
				// The list is always kept sorted, so comparing with the old last entry is enough.
				// Only a lower index needs a full sort.
				bool isSortingRequired = layerIndex < previousLayerIndex;
				if (isSortingRequired)
				{
					_layers.Sort(Comparer);
				}
			}

			layer.Register(this);
			// Layers are renumbered from 0, each starting at the value the previous one returned.
			// For example, if the first returns 5, the second starts at 5.
			UpdateSortingOrder();
		}

		public void UnregisterLayer(SceneLayerIndex layerIndex)
		{
			if (TryGetLayer(layerIndex, out int layerPosition, out SceneLayer layer))
			{
				_layers.RemoveAt(layerPosition);
				// The layer is unregistered before being reset to -1, so any UpdateSortingOrder
				// call it makes no longer reaches this manager.
				layer.Unregister();
				layer.SetSortingOrder(-1);

				// Update other layers sorting order
				UpdateSortingOrder();
			}
		}


		/// <exception cref="System.Exception">When layer by the index is not found.</exception>
		public TSceneLayer GetLayer<TSceneLayer>(SceneLayerIndex layerIndex) where TSceneLayer : SceneLayer
		{
			if (TryGetLayer(layerIndex, out int layerPosition, out SceneLayer layer))
			{
				// A layer found under a different type throws the same "not found" exception.
				if (layer is TSceneLayer typedLayer)
				{
					return typedLayer;
				}
			}
			throw new Exception($"Layer with index \"{layerIndex}\" not found.");
		}

		public bool TryGetLayer<TSceneLayer>(SceneLayerIndex layerIndex, [MaybeNullWhen(false)] out TSceneLayer layer) where TSceneLayer : SceneLayer
		{
			if (TryGetLayer(layerIndex, out int layerPosition, out SceneLayer rawLayer))
			{
				// A type mismatch returns false, just as an absent index does.
				if (rawLayer is TSceneLayer typedLayer)
				{
					layer = typedLayer;
					return true;
				}
			}
			layer = default;
			return false;
		}


		internal void UpdateSortingOrder()
		{
			int sortingOrder = 0;
			foreach (LayerPair layerPair in _layers)
			{
				sortingOrder = layerPair.Layer.SetSortingOrder(sortingOrder);
			}
		}

		private bool TryGetLayer(SceneLayerIndex layerIndex, out int index, [MaybeNullWhen(false)] out SceneLayer layer)
		{
			for (int i = 0; i < _layers.Count; i++)
			{
				LayerPair layerPair = _layers[i];
				if (layerPair.LayerIndex == layerIndex)
				{
					index = i;
					layer = layerPair.Layer;
					return true;
				}
			}
			// When the index is absent, the position is -1 and the layer is null.
			index = -1;
			layer = null;
			return false;
		}
	}
}
