// Stand-in for Feel's MoreMountains.Feedbacks.MMF_Player (Feel package): plays and stops, keeping whether and how often it played.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }
        public int PlayCount { get; private set; }

        public void PlayFeedbacks()
        {
            IsPlaying = true;
            PlayCount++;
        }

        public void PlayFeedbacks(Vector3 position) => PlayFeedbacks();

        public void StopFeedbacks() => IsPlaying = false;
    }
}
