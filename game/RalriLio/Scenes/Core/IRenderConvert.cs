/*
 * Declares a disposable contract for requesting a render and exposing the Unity Renderer involved.
 */
using System;
using UnityEngine;

namespace RalriLio.Scenes.Core
{
    public interface IRenderConverter : IDisposable
    {
        void RequestRender();
        Renderer Renderer { get; }
    }
}
