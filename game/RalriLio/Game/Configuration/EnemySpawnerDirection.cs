/*
 * Eight compass directions numbered clockwise from North (0) to NorthWest (7). InspectorName gives
 * the diagonal values hyphenated labels in the Unity Inspector.
 */
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    public enum EnemySpawnerDirection
    {
        North = 0,
        [InspectorName("North-East")]
        NorthEast = 1,
        East = 2,
        [InspectorName("South-East")]
        SouthEast = 3,
        South = 4,
        [InspectorName("South-West")]
        SouthWest = 5,
        West = 6,
        [InspectorName("North-West")]
        NorthWest = 7
    }
}
