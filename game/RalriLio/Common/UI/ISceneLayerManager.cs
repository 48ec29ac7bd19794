/*
 * Contract for a registry of scene layers keyed by index; TryGetLayer's out value may be null only
 * when it returns false.
 */
using System.Diagnostics.CodeAnalysis;

namespace RalriLio.Common.UI
{
	public interface ISceneLayerManager
	{
		void RegisterLayer(SceneLayerIndex layerIndex, SceneLayer layer);

		void UnregisterLayer(SceneLayerIndex layerIndex);

		TSceneLayer GetLayer<TSceneLayer>(SceneLayerIndex layerIndex) where TSceneLayer : SceneLayer;

		bool TryGetLayer<TSceneLayer>(SceneLayerIndex layerIndex, [MaybeNullWhen(false)] out TSceneLayer layer) where TSceneLayer : SceneLayer;
	}
}
