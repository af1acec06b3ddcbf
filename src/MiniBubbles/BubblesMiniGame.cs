/*
 * Keeps the single game instance and the running score, and raises OnScoreChanged on every change,
 * including the zero set in Awake and on try-again. The score grows when a cluster is destroyed,
 * using a formula that grows with the square of the cluster size.
 */
using UnityEngine;

namespace MiniBubbles
{
    [RequireComponent(typeof(GridController))]
    [RequireComponent(typeof(AnimationController))]
    [RequireComponent(typeof(UIController))]
    public class BubblesMiniGame : MonoBehaviour
    {
        public static BubblesMiniGame Instance { get; private set; }
        
        public int Score
        {
            get { return score; }
            private set
            {
                score = value;
                EventsController.TriggerOnScoreChanged(score);
            }
        }

        [SerializeField] private int scoreMultiplier = 5;
        
        private int score;
        
        #region MonoBehaviour Methods

        protected virtual void Awake()
        {
            // A second copy destroys its own GameObject, and with it the required controllers
            // attached to that object.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            Score = 0;
        }

        protected virtual void OnEnable()
        {
            EventsController.OnClusterDestroyed += UpdateScore;
            EventsController.OnTryAgainButtonClicked += ResetScore;
        }

        protected virtual void OnDisable()
        {
            EventsController.OnClusterDestroyed -= UpdateScore;
            EventsController.OnTryAgainButtonClicked -= ResetScore;
        }
        #endregion
        
        private void UpdateScore(int clusterSize)
        {
            // Example: a cluster of 4 with multiplier 5 adds 4 * 3 * 5 = 60, while a single bubble
            // adds 0.
            Score += clusterSize * (clusterSize - 1) * scoreMultiplier;
        }

        public void ResetScore()
        {
            Score = 0;
        }
    }
}
