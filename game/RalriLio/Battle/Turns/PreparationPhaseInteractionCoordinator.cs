/*
 * Turns placement, rotation and gun preview on for preparation and off again. At commit it
 * captures the gun's shot together with a snapshot of element placements and aim. The constructor
 * starts with everything disabled. Calls are expected in this order: EnterPreparation,
 * TryCommitPreparation, ExitPreparation, then TryFireCommittedShot, which fires the stored shot at
 * most once per turn.
 */
using System.Collections.Generic;
using Client.Gameplay.Input;
using Client.Gameplay.LaserSystem;
using RalriLio.Battlefield.Placement;
using UnityEngine;
using VContainer;

namespace RalriLio.Battle.Turns
{
	/// <summary>
	/// Owns all direct player manipulation during the Preparation phase.
	/// </summary>
	public sealed class PreparationPhaseInteractionCoordinator
	{
		private readonly PreparationPlacementController _placement;
		private readonly DragRotationController _rotation;
		private readonly Gun _gun;

		private bool _shotConsumed;
		private Gun.CommittedShot _committedShot;

		[Inject]
		public PreparationPhaseInteractionCoordinator(
			PreparationPlacementController placement,
			DragRotationController rotation,
			Gun gun)
		{
			_placement = placement;
			_rotation = rotation;
			_gun = gun;
			_placement.SetInteractionEnabled(false);
			_rotation.SetInteractionEnabled(false);
			_gun.SetPreviewEnabled(false);
			_gun.SetDebugControlsEnabled(false);
		}

		public bool IsPreparationActive { get; private set; }

		public PreparationSnapshot LastCommittedSnapshot { get; private set; }

		public void EnterPreparation()
		{
			IsPreparationActive = true;
			LastCommittedSnapshot = null;
			_shotConsumed = false;
			_committedShot = null;
			_gun.ResetForNewTurn();
			_placement.SetInteractionEnabled(true);
			_rotation.SetInteractionEnabled(true);
			_gun.SetPreviewEnabled(true);
			_gun.PlayPreparationFeedback();
		}

		public bool TryCommitPreparation()
		{
			// Refused outside preparation, after a commit this turn, during a placement or
			// rotation drag, or when the gun cannot fire.
			if (!IsPreparationActive
				|| LastCommittedSnapshot != null
				|| _placement.HasActiveInteraction
				|| _rotation.IsDragging
				|| !_gun.CanFire)
			{
				return false;
			}

			// Capture the exact final tray placement just before leaving Preparation.
			_placement.SettlePlacedVisuals();

			// If capture fails, the visuals are already settled but interaction stays on, so the
			// player can adjust the setup and commit again.
			if (!_gun.TryCaptureShot(out Gun.CommittedShot committedShot))
			{
				return false;
			}

			_rotation.SetInteractionEnabled(false);
			_placement.SetInteractionEnabled(false);
			LastCommittedSnapshot = CaptureSnapshot();
			_committedShot = committedShot;
			_gun.SetPreviewEnabled(false);
			return true;
		}

		public void ExitPreparation()
		{
			IsPreparationActive = false;
			_rotation.SetInteractionEnabled(false);
			_placement.SetInteractionEnabled(false);
			_gun.SetPreviewEnabled(false);
		}

		public bool TryFireCommittedShot(out float visibleDuration)
		{
			// The duration is assigned before the checks so the caller always gets a value, using
			// the gun's default when nothing was committed.
			visibleDuration = _committedShot?.VisibleDuration ?? _gun.ShotVisibleDuration;
			if (LastCommittedSnapshot == null || _committedShot == null || _shotConsumed)
			{
				return false;
			}

			bool fired = _gun.Fire(_committedShot);
			// The shot is marked consumed only after a successful fire, so a failed Fire can be
			// retried until EnterPreparation resets the flag.
			if (fired)
			{
				_shotConsumed = true;
			}

			return fired;
		}

		private PreparationSnapshot CaptureSnapshot()
		{
			IReadOnlyList<PreparedOpticalPlacement> placements = _placement.CapturePlacements();
			var elements = new List<PreparedOpticalElementState>(placements.Count);
			foreach (PreparedOpticalPlacement placement in placements)
			{
				var rotatable = placement.Visual != null
					? placement.Visual.GetComponentInChildren<DragRotatable>(includeInactive: true)
					: null;
				// Mathf.Repeat keeps the angle in the range 0 to 360, and an element without a
				// DragRotatable child records 0.
				float rotation = rotatable != null
					? Mathf.Repeat(rotatable.transform.eulerAngles.z, 360f)
					: 0f;
				elements.Add(new PreparedOpticalElementState(
					placement.PlacementId,
					placement.Cell,
					placement.Definition,
					rotation));
			}

			// The aim comes from the z rotation of the gun's root transform, not from the gun's
			// own transform.
			return new PreparationSnapshot(
				Mathf.Repeat(_gun.transform.root.eulerAngles.z, 360f),
				elements);
		}
	}

	public sealed class PreparationSnapshot
	{
		public PreparationSnapshot(
			float aimRotationDegrees,
			IReadOnlyList<PreparedOpticalElementState> elements)
		{
			AimRotationDegrees = aimRotationDegrees;
			// A null element list becomes empty, so readers need no null check.
			Elements = elements ?? System.Array.Empty<PreparedOpticalElementState>();
		}

		public float AimRotationDegrees { get; }

		public IReadOnlyList<PreparedOpticalElementState> Elements { get; }
	}

	public readonly struct PreparedOpticalElementState
	{
		public PreparedOpticalElementState(
			int placementId,
			Vector2Int cell,
			RalriLio.Battlefield.Placement.OpticalPlacementDefinition definition,
			float rotationDegrees)
		{
			PlacementId = placementId;
			Cell = cell;
			Definition = definition;
			RotationDegrees = rotationDegrees;
		}

		public int PlacementId { get; }

		public Vector2Int Cell { get; }

		public RalriLio.Battlefield.Placement.OpticalPlacementDefinition Definition { get; }

		public float RotationDegrees { get; }
	}
}
