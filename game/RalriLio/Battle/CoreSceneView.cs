/*
 * Provides the battle HUD, a camera holder and a scene restart button. CoreSceneView wires the
 * end-turn button to one listener from code and writes a single text label. That label shows
 * either the turn and phase, a compact battle status or the final level result, and each of these
 * calls also sets whether the end-turn button can be pressed. RestartLevelButton reloads the
 * active scene on a click and blocks repeat clicks while the reload is pending.
 */
using System;
using RalriLio.Battle.Turns;
using UnityEngine;
using UnityEngine.UI;

namespace RalriLio.Battle
{
    public class CoreCamera : MonoBehaviour
    {
        [SerializeField]
        private Camera _mainCamera;

        public Camera Camera => _mainCamera;

        public void Shake(float amplitude, float duration = 0.5f)
        {
        }
    }

    /// <summary>
    /// Привязывает состояние и события активного боя к экрану:
    /// <list type="bullet">
    /// <item>Показывает очеловечанные названия фаз и состояний.</item>
    /// </list>
    /// </summary>
    public class CoreSceneView : MonoBehaviour, IDisposable
    {
        [SerializeField]
        private CoreCamera _mainCamera;

        [SerializeField]
        private Button _endTurnButton;

        [SerializeField]
        private Text _turnLabel;

        public CoreCamera Camera => _mainCamera;

        /// <summary>
        /// The listener is added on top of any listeners already present; calling this twice makes
        /// one click invoke both.
        /// </summary>
        public void Initialize(UnityEngine.Events.UnityAction listener)
        {
            _endTurnButton.onClick.AddListener(listener);
        }

        public void Dispose()
        {
            // Removes every listener added from code, not only the one passed to Initialize.
            _endTurnButton.onClick.RemoveAllListeners();
        }

        public void SetTurn(int turnNumber, BattlePhase phase)
        {
            // For turn 3 in Preparation this shows "TURN 3  ·  PREPARATION", using the enum name
            // in upper case.
            _turnLabel.text = $"TURN {turnNumber}  ·  {phase.ToString().ToUpperInvariant()}";
            // End turn can be pressed only during Preparation.
            _endTurnButton.interactable = phase == BattlePhase.Preparation;
        }

        public void SetBattleStatus(
            int turnNumber,
            BattlePhase phase,
            float health,
            int activeEnemies,
            int defeatedEnemies)
        {
            // Any phase without its own case, such as Idle, shows "OFF".
            string phaseLabel = phase switch
            {
                BattlePhase.Preparation => "PREP",
                BattlePhase.Laser => "LASER",
                BattlePhase.Resolution => "RES",
                BattlePhase.Enemy => "ENEMY",
                _ => "OFF",
            };

            // Health is rounded to a whole number: turn 2, Laser, 75.6 HP, 3 active and 1 defeated
            // gives "T2 LASER · HP76 E3 K1".
            _turnLabel.text = $"T{turnNumber} {phaseLabel} · HP{health:0} " +
                              $"E{activeEnemies} K{defeatedEnemies}";
            _endTurnButton.interactable = phase == BattlePhase.Preparation;
        }

        public void SetLevelResult(
            Game.Configuration.Runtime.LevelRunStatus status,
            int turnNumber,
            int defeatedEnemies)
        {
            // Any status other than Completed is shown as DEFEAT.
            string label = status == Game.Configuration.Runtime.LevelRunStatus.Completed
                ? "VICTORY"
                : "DEFEAT";
            _turnLabel.text = $"{label} · T{turnNumber} · K{defeatedEnemies}";
            // The button stays disabled after a result because no further turn can be ended.
            _endTurnButton.interactable = false;
        }
    }

    /// <summary>
    /// Перезагружает активную сцену.
    /// Кнопка сама отключает повторное срабатывание на время перезагрузки.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public sealed class RestartLevelButton : MonoBehaviour
    {
        private Button _button;
        private bool _isRestarting;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(RestartLevel);
        }

        private void OnDestroy()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(RestartLevel);
            }
        }

        private void RestartLevel()
        {
            // The flag and the disabled button stop a second click from starting another load
            // before the scene is replaced.
            if (_isRestarting)
            {
                return;
            }

            _isRestarting = true;
            _button.interactable = false;
            // Single mode replaces every loaded scene, so this component and its flag are
            // destroyed and recreated in a fresh state.
            UnityEngine.SceneManagement.SceneManager.LoadScene(
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
    }
}
