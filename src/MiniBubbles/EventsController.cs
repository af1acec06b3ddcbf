/*
 * A static event hub through which the components communicate without holding references to each
 * other. Each event has a Trigger method that raises it only when it has subscribers. Handlers run
 * synchronously inside the Trigger call, in the order they were added. The shown components
 * subscribe in OnEnable and unsubscribe in OnDisable, so only enabled objects receive events.
 */
namespace MiniBubbles
{
    public static class EventsController
    {
        public delegate void ClusterDestroyedHandler(int clusterSize);
        public delegate void RearrangeAnimationStartedHandler();
        public delegate void RearrangeAnimationFinishedHandler();
        public delegate void GameOverHandler(int score);
        public delegate void ScoreChangedHandler(int score);
        public delegate void TryAgainButtonClickedHandler();
        public delegate void GridControllerStartedHandler();
        
        
        /// <summary>
        /// Raised with the number of bubbles removed; BubblesMiniGame turns this number into score.
        /// </summary>
        public static event ClusterDestroyedHandler OnClusterDestroyed;

        public static event RearrangeAnimationStartedHandler OnRearrangeAnimationStarted;
        public static event RearrangeAnimationFinishedHandler OnRearrangeAnimationFinished;

        /// <summary>
        /// Carries the final score; BubbleBackground switches off navigation when this is raised.
        /// </summary>
        public static event GameOverHandler OnGameOver;
        
        public static event ScoreChangedHandler OnScoreChanged;

        /// <summary>
        /// On this event, BubblesMiniGame resets the score and BubbleBackground restores automatic
        /// navigation.
        /// </summary>
        public static event TryAgainButtonClickedHandler OnTryAgainButtonClicked;

        /// <summary>
        /// AnimationController computes its translation and scale speeds from GridController's cell
        /// sizes on this event, so those speeds keep their default value until it fires.
        /// </summary>
        public static event GridControllerStartedHandler OnGridControllerStarted;
        
        /// <summary>
        /// These are plain Action events with no custom delegate type, unlike the others.
        /// </summary>
        public static event System.Action OnScaleAnimationStarted;
        public static event System.Action OnScaleAnimationFinished;

        public static void TriggerOnClusterDestroyed(int clusterSize)
        {
            // The null check skips the call when nothing is subscribed, which would otherwise
            // throw NullReferenceException. Every Trigger method below follows the same pattern.
            if (OnClusterDestroyed != null)
            {
                OnClusterDestroyed(clusterSize);
            }
        }

        public static void TriggerOnRearrangeAnimationStarted()
        {
            if (OnRearrangeAnimationStarted != null)
            {
                OnRearrangeAnimationStarted();
            }
        }

        public static void TriggerOnRearrangeAnimationFinished()
        {
            if (OnRearrangeAnimationFinished != null)
            {
                OnRearrangeAnimationFinished();
            }
        }
        
        public static void TriggerOnGameOver(int score)
        {
            if (OnGameOver != null)
            {
                OnGameOver(score);
            }
        }

        public static void TriggerOnScoreChanged(int score)
        {
            if (OnScoreChanged != null)
            {
                OnScoreChanged(score);
            }
        }
        
        public static void TriggerOnTryAgainButtonClicked()
        {
            if (OnTryAgainButtonClicked != null)
            {
                OnTryAgainButtonClicked();
            }
        }
        
        public static void TriggerOnGridControllerStarted()
        {
            if (OnGridControllerStarted != null)
            {
                OnGridControllerStarted();
            }
        }
        
        public static void TriggerOnScaleAnimationStarted()
        {
            if (OnScaleAnimationStarted != null)
            {
                OnScaleAnimationStarted();
            }
        }
        
        public static void TriggerOnScaleAnimationFinished()
        {
            if (OnScaleAnimationFinished != null)
            {
                OnScaleAnimationFinished();
            }
        }
    }
}
