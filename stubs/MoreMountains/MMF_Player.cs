// Stand-in for Feel's MoreMountains.Feedbacks.MMF_Player (Feel package): plays and stops, keeping whether, how often and where it last played.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }
        public int PlayCount { get; private set; }
        public Vector3 LastPlayPosition { get; private set; }

        public void PlayFeedbacks() => PlayFeedbacks(transform.position);

        public void PlayFeedbacks(Vector3 position)
        {
            IsPlaying = true;
            PlayCount++;
            LastPlayPosition = position;
        }

        public void StopFeedbacks() => IsPlaying = false;
    }
}
