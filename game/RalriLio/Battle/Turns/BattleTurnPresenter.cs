/*
 * Keeps the core battle view in step with turn, health and level-progress changes, and routes the
 * view's end-turn button to the preparation phase. Initialize gives the view its click callback,
 * subscribes to the three change events and draws once. Each event redraws the view from current
 * state, and Dispose undoes the setup.
 */
using System;
using RalriLio.Battle.Levels;
using VContainer;
using VContainer.Unity;
using UnityEngine.Events;
using Client.Gameplay.Combat;

namespace RalriLio.Battle.Turns
{
	/// <summary>Connects battle turn system events to the core battle UI view.</summary>
	public sealed class BattleTurnPresenter : IInitializable, IDisposable
	{
		[Inject]
		private readonly IBattleTurnSystem _battleTurns;

		[Inject]
		private readonly PreparationPhaseController _preparationPhase;

		[Inject]
		private readonly CoreSceneView _sceneView;

		[Inject]
		private readonly Game.Configuration.Runtime.GameSession _session;

		[Inject]
		private readonly PlayerHealth _playerHealth;

		[Inject]
		private readonly LevelProgressController _levelProgress;

		/// <summary>
		/// Makes repeated Initialize or Dispose calls no-ops, so handlers are never added twice and
		/// a view that was never set up is not torn down.
		/// </summary>
		private bool _isInitialized;

		public void Initialize()
		{
			if (_isInitialized)
			{
				return;
			}

			_isInitialized = true;
			_sceneView.Initialize(OnEndTurnClicked);
			_battleTurns.PhaseChanged += OnPhaseChanged;
			_playerHealth.HealthChanged += OnHealthChanged;
			_levelProgress.ProgressChanged += OnProgressChanged;
			UpdateView();
		}

		public void Dispose()
		{
			if (!_isInitialized)
			{
				return;
			}

			_sceneView.Dispose();
			_battleTurns.PhaseChanged -= OnPhaseChanged;
			_playerHealth.HealthChanged -= OnHealthChanged;
			_levelProgress.ProgressChanged -= OnProgressChanged;
			_isInitialized = false;
		}

		private void OnEndTurnClicked()
		{
			_preparationPhase.TryComplete();
		}

		private void OnPhaseChanged(BattlePhase _)
		{
			UpdateView();
		}

		private void OnHealthChanged(float _, float __)
		{
			UpdateView();
		}

		private void OnProgressChanged()
		{
			UpdateView();
		}

		/// <summary>
		/// Once the session level is finished, the result view replaces the live status, so turn,
		/// phase and health are no longer pushed.
		/// </summary>
		private void UpdateView()
		{
			Game.Configuration.Runtime.LevelState level = _session.Level;
			if (level.IsFinished)
			{
				_sceneView.SetLevelResult(
					level.Status,
					level.FinishedTurn,
					level.DestroyedEnemyCount);
				return;
			}

			_sceneView.SetBattleStatus(
				_battleTurns.TurnNumber,
				_battleTurns.Phase,
				_playerHealth.CurrentHealth,
				level.ActiveEnemyCount,
				level.DestroyedEnemyCount);
		}
	}
}
