/*
 * Plays MMF_Player feedbacks when the pointer enters or leaves a UI Button and when the button is
 * clicked. The click listener is added in OnEnable and removed in OnDisable, and _isSubscribed
 * prevents a double add or a stray remove. Feedback plays only while this component is active and
 * the button is interactable. A hover exit plays only after an enter that passed that same check.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalriLio.Common.UI
{
    [RequireComponent(typeof(Button))]
    [DisallowMultipleComponent]
    public sealed class ButtonFeelFeedbacks : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button _button;
        [SerializeField] private MMF_Player _hoverEnterFeedback;
        [SerializeField] private MMF_Player _hoverExitFeedback;
        [SerializeField] private MMF_Player _clickFeedback;
        /// <summary>
        /// When on, all three players are stopped before any one plays, so a click cuts off a
        /// running hover effect.
        /// </summary>
        [SerializeField] private bool _stopOtherFeedbacksBeforePlay = true;

        private bool _isSubscribed;
        /// <summary>
        /// Set only by an enter that passed CanPlay. OnDisable clears it, so an exit after
        /// re-enabling does not play for a hover that started before.
        /// </summary>
        private bool _isPointerInside;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, which fills the
        /// field. Awake covers instances where it was left empty.
        /// </summary>
        private void Reset()
        {
            _button = GetComponent<Button>();
        }

        private void Awake()
        {
            // If the field is still empty here, OnEnable, which runs after Awake, can still
            // subscribe.
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }
        }

        private void OnEnable()
        {
            Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
            _isPointerInside = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!CanPlay())
            {
                return;
            }

            _isPointerInside = true;
            Play(_hoverEnterFeedback);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isPointerInside)
            {
                return;
            }

            // Cleared before the CanPlay check so the hover state stays correct even when the
            // button has become non-interactable.
            _isPointerInside = false;

            if (!CanPlay())
            {
                return;
            }

            Play(_hoverExitFeedback);
        }

        private void Subscribe()
        {
            if (_isSubscribed || _button == null)
            {
                return;
            }

            _button.onClick.AddListener(OnClick);
            _isSubscribed = true;
        }

        private void Unsubscribe()
        {
            if (!_isSubscribed || _button == null)
            {
                return;
            }

            _button.onClick.RemoveListener(OnClick);
            _isSubscribed = false;
        }

        private void OnClick()
        {
            if (!CanPlay())
            {
                return;
            }

            Play(_clickFeedback);
        }

        private bool CanPlay()
        {
            return isActiveAndEnabled
                   && _button != null
                   && _button.IsInteractable();
        }

        private void Play(MMF_Player player)
        {
            if (player == null)
            {
                return;
            }

            if (_stopOtherFeedbacksBeforePlay)
            {
                Stop(_hoverEnterFeedback);
                Stop(_hoverExitFeedback);
                Stop(_clickFeedback);
            }
            else
            {
                // Stopping this player first restarts it if it is still running.
                Stop(player);
            }

            player.PlayFeedbacks();
        }

        private static void Stop(MMF_Player player)
        {
            if (player == null)
            {
                return;
            }

            player.StopFeedbacks();
        }
    }
}
