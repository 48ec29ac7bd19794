/*
 * Runs the enemy part of a turn: each active living Enemy is planned toward the player, all moves
 * animate together, then base-contact damage is applied one attacker at a time. Scheduled spawns
 * happen before planning or after attacks, as EnemyPhaseSettings decides, and level progress is
 * evaluated last. A dead player at the start or after attacks stops the battle and skips spawning
 * and evaluation.
 */
using System;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using Client.Player;
using Cysharp.Threading.Tasks;
using RalriLio.Battle.Levels;
using UnityEngine;
using VContainer;
using Object = UnityEngine.Object;

namespace RalriLio.Battle.Turns
{
	/// <summary>Moves enemies and resolves base contact.</summary>
	public sealed class EnemyPhaseController : IBattlePhaseController
	{
		private readonly IBattleTurnSystem _battleTurns;
		private readonly PlayerController _player;
		private readonly PlayerHealth _playerHealth;
		private readonly EnemyPhaseSettings _settings;
		private readonly LevelProgressController _levelProgress;

		[Inject]
		public EnemyPhaseController(
			IBattleTurnSystem battleTurns,
			PlayerController player,
			PlayerHealth playerHealth,
			EnemyPhaseSettings settings,
			LevelProgressController levelProgress)
		{
			_battleTurns = battleTurns;
			_player = player;
			_playerHealth = playerHealth;
			_settings = settings;
			_levelProgress = levelProgress;
		}

		public BattlePhase Phase => BattlePhase.Enemy;

		public async UniTask RunAsync(System.Threading.CancellationToken cancellationToken)
		{
			// Checked before anything moves, so a battle already lost does not play another enemy
			// turn.
			if (!_playerHealth.IsAlive)
			{
				_battleTurns.StopBattle();
				return;
			}

			if (_settings.SpawnTiming == EnemySpawnTiming.BeforeActions)
			{
				SpawnScheduledEnemies();
			}

			// Plans are fixed once from the start positions, so the lerp and attack steps re-check
			// liveness rather than re-planning.
			List<EnemyPhaseAction> actions = PlanEnemyActions();
			await AnimateMovementAsync(actions, cancellationToken);
			await ResolveAttacksAsync(actions, cancellationToken);

			if (!_playerHealth.IsAlive)
			{
				_battleTurns.StopBattle();
				return;
			}

			if (_settings.SpawnTiming == EnemySpawnTiming.AfterActions)
			{
				SpawnScheduledEnemies();
			}

			_levelProgress.Evaluate();
		}

		private List<EnemyPhaseAction> PlanEnemyActions()
		{
			// Sorting by InstanceID gives a fixed planning order, and therefore a fixed attack
			// order, for a given set of objects.
			Enemy[] enemies = Object.FindObjectsByType<Enemy>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
			var actions = new List<EnemyPhaseAction>(enemies.Length);
			// Reading the position as a Vector2 drops z, and the destination below restores the
			// enemy's own z.
			Vector2 origin = _player.transform.position;
			for (int i = 0; i < enemies.Length; i++)
			{
				Enemy enemy = enemies[i];
				if (enemy == null || !enemy.IsAlive)
				{
					continue;
				}

				Vector3 start = enemy.transform.position;
				EnemyTurnPlan plan = EnemyTurnRules.Plan(start, origin, enemy.Stats);
				var destination = new Vector3(plan.Destination.x, plan.Destination.y, start.z);
				enemy.FaceDirection(destination - start);
				actions.Add(new EnemyPhaseAction(enemy, start, destination, plan.AttacksBase));
			}

			return actions;
		}

		private async UniTask AnimateMovementAsync(
			IReadOnlyList<EnemyPhaseAction> actions,
			System.Threading.CancellationToken cancellationToken)
		{
			float duration = _settings.MovementDurationSeconds;
			bool hasVisibleMovement = false;
			for (int i = 0; i < actions.Count; i++)
			{
				EnemyPhaseAction action = actions[i];
				// Enemies whose squared displacement is within Mathf.Epsilon get no movement
				// feedback and do not count toward animating.
				if ((action.Destination - action.StartPosition).sqrMagnitude <= Mathf.Epsilon)
				{
					continue;
				}

				hasVisibleMovement = true;
				action.Enemy.PlayMovementFeedback();
			}

			// With no real movement or a zero duration, every enemy snaps to its destination in
			// one call at progress 1.
			if (!hasVisibleMovement || duration <= 0f)
			{
				ApplyMovement(actions, 1f);
				return;
			}

			float elapsed = 0f;
			while (elapsed < duration)
			{
				cancellationToken.ThrowIfCancellationRequested();
				await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
				// Unscaled time keeps real speed whatever Time.timeScale is, and the clamp makes
				// the last frame land exactly on 1; for example, a duration of 0.35 with 0.2 s
				// frames gives progress 0.571 and then 1.
				elapsed = Mathf.Min(duration, elapsed + Time.unscaledDeltaTime);
				ApplyMovement(actions, elapsed / duration);
			}
		}

		private static void ApplyMovement(IReadOnlyList<EnemyPhaseAction> actions, float progress)
		{
			for (int i = 0; i < actions.Count; i++)
			{
				EnemyPhaseAction action = actions[i];
				if (action.Enemy == null || !action.Enemy.IsAlive)
				{
					continue;
				}

				action.Enemy.transform.position = Vector3.Lerp(
					action.StartPosition,
					action.Destination,
					progress);
			}
		}

		private async UniTask ResolveAttacksAsync(
			IReadOnlyList<EnemyPhaseAction> actions,
			System.Threading.CancellationToken cancellationToken)
		{
			for (int i = 0; i < actions.Count; i++)
			{
				EnemyPhaseAction action = actions[i];
				// Only plans flagged AttacksBase deal damage, and an enemy no longer alive is
				// skipped even if it reached the base.
				if (!action.AttacksBase || action.Enemy == null || !action.Enemy.IsAlive)
				{
					continue;
				}

				// Hit feedback plays only when TakeDamage returns true, while ResolveBaseContact
				// runs either way.
				if (_playerHealth.TakeDamage(action.Enemy.Stats.AttackDamage))
				{
					_player.PlayEnemyDamageFeedback();
				}

				action.Enemy.ResolveBaseContact();
				// Stops at the killing blow so that RunAsync sees the dead player and stops the
				// battle.
				if (!_playerHealth.IsAlive)
				{
					return;
				}

				// The unscaled pause follows every attack that leaves the player alive, including
				// the last one.
				float delay = _settings.DelayBetweenAttacksSeconds;
				if (delay > 0f)
				{
					await UniTask.Delay(
						TimeSpan.FromSeconds(delay),
						ignoreTimeScale: true,
						cancellationToken: cancellationToken);
				}
			}
		}

		private void SpawnScheduledEnemies()
		{
			EnemySpawner[] spawners = Object.FindObjectsByType<EnemySpawner>(
				FindObjectsInactive.Exclude,
				FindObjectsSortMode.InstanceID);
			// Every spawner receives the same turn number.
			int scheduledTurn = _settings.ResolveScheduledTurn(_battleTurns.TurnNumber);
			for (int i = 0; i < spawners.Length; i++)
			{
				spawners[i].SpawnForTurn(scheduledTurn);
			}
		}

		/// <summary>
		/// Per-enemy record from planning time: the enemy, its start, its destination and whether
		/// it hits the base.
		/// </summary>
		private readonly struct EnemyPhaseAction
		{
			public EnemyPhaseAction(
				Enemy enemy,
				Vector3 startPosition,
				Vector3 destination,
				bool attacksBase)
			{
				Enemy = enemy;
				StartPosition = startPosition;
				Destination = destination;
				AttacksBase = attacksBase;
			}

			public Enemy Enemy { get; }

			public Vector3 StartPosition { get; }

			public Vector3 Destination { get; }

			public bool AttacksBase { get; }
		}
	}

	/// <summary>
	/// Tuning values for the enemy phase and player health; the getters clamp them, so values below
	/// the minimum passed through the constructor still read as valid.
	/// </summary>
	[Serializable]
	public sealed class EnemyPhaseSettings
	{
		[SerializeField, Min(0.01f)]
		private float _playerMaxHealth = 10f;

		[SerializeField, Min(0f)]
		private float _movementDurationSeconds = 0.35f;

		[SerializeField, Min(0f)]
		private float _delayBetweenAttacksSeconds = 0.1f;

		[SerializeField]
		private EnemySpawnTiming _spawnTiming = EnemySpawnTiming.AfterActions;

		[SerializeField]
		private bool _spawnFirstWaveOnLoad = true;

		public EnemyPhaseSettings()
		{
		}

		public EnemyPhaseSettings(
			float playerMaxHealth,
			float movementDurationSeconds,
			float delayBetweenAttacksSeconds,
			EnemySpawnTiming spawnTiming,
			bool spawnFirstWaveOnLoad = true)
		{
			_playerMaxHealth = playerMaxHealth;
			_movementDurationSeconds = movementDurationSeconds;
			_delayBetweenAttacksSeconds = delayBetweenAttacksSeconds;
			_spawnTiming = spawnTiming;
			_spawnFirstWaveOnLoad = spawnFirstWaveOnLoad;
		}

		public float PlayerMaxHealth => Mathf.Max(0.01f, _playerMaxHealth);

		public float MovementDurationSeconds => Mathf.Max(0f, _movementDurationSeconds);

		public float DelayBetweenAttacksSeconds => Mathf.Max(0f, _delayBetweenAttacksSeconds);

		public EnemySpawnTiming SpawnTiming => _spawnTiming;

		public bool SpawnFirstWaveOnLoad => _spawnFirstWaveOnLoad;

		/// <summary>
		/// With AfterActions and first-wave spawning on, turn 0 or 1 gives 2 and turn 5 gives 6.
		/// With BeforeActions, turn 5 stays 5. int.MaxValue is returned unchanged so it cannot
		/// overflow.
		/// </summary>
		internal int ResolveScheduledTurn(int currentTurn)
		{
			int resolvedTurn = Mathf.Max(1, currentTurn);

			// After a prologue enemy action, show the first catalog wave on the upcoming
			// player preparation turn instead of immediately covering the empty map.
			if (_spawnTiming == EnemySpawnTiming.AfterActions
				&& _spawnFirstWaveOnLoad
				&& resolvedTurn < int.MaxValue)
			{
				resolvedTurn++;
			}

			return resolvedTurn;
		}
	}
}
