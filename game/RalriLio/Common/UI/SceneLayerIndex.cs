namespace RalriLio.Common.UI
{
	/// <summary>The scene layers, in the order they are drawn (first is behind).</summary>
	public enum SceneLayerIndex
	{
		/// <summary>
		/// Explicit values fix draw order. Keep them ascending from back to front.
		/// </summary>
		World = 0,
		Ui = 1,
		Overlay = 2
	}
}
