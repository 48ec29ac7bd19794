using UnityEngine;

namespace RalriLio.Battlefield.Placement
{
    /// <summary>The optical surface family of a placeable element.</summary>
    public enum OpticalElementKind
    {
        Mirror,
        Prism
    }

    /// <summary>Player-facing reason a placement request can be accepted or rejected.</summary>
    public enum PlacementValidationStatus
    {
        Valid,
        OutsideBoard,
        ReservedForPlayer,
        Occupied,
        BlockedByUserInterface,
        /// <summary>
        /// Also passed when no drag is active, where the status is ignored and idle text shows.
        /// </summary>
        Unavailable
    }
}
