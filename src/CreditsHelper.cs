/*
 * Scrolls a credits panel upward from its saved start position each time the object is enabled.
 * When the panel reaches y = 0 it shows a bubble mini-game score label, makes that label's parent
 * canvas group interactable, and subscribes to score and game-over events, which are forwarded to
 * VCore. While the panel scrolls, pointer down and up change the target scroll speed, and the
 * actual speed eases toward that target each frame. OnDisable removes the event subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using MiniBubbles;
using Verto;

public class CreditsHelper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public RectTransform contentWrapper;
    public Text bubblesScoreLabel;
    public Text versionLabel;

    const float defaultScrollSpeed = 120.0f;
    const float turboScroll = 5.0f;

    float targetScrollSpeed;
    float scrollSpeed;
    Vector2 startPosition;
    bool isScrolling;

    void Awake()
    {
        // Captured once in Awake so that OnEnable can reset the panel to its layout position every
        // time it is shown.
        startPosition = contentWrapper.anchoredPosition;

        if (versionLabel)
        {
			// The version text arrives through a callback, so the label is filled whenever VCore
			// delivers it, not necessarily during Awake.
			VCore.get().getPackageVersion(delegate(string v) {
                versionLabel.text = v;
            });
        }
    }

    void OnEnable()
    {
        contentWrapper.anchoredPosition = startPosition;
        // Hides the score label and blocks the mini-game until the scroll has finished.
        ToggleBubbleGameInteraction(false);

        targetScrollSpeed = defaultScrollSpeed;
        scrollSpeed = 0;
        // Stops any scroll coroutine already running before a new one starts, so only one moves
        // the panel.
        StopAllCoroutines();
        StartCoroutine(ScrollCreditsWrapper());
    }

    void OnDisable()
    {
        EventsController.OnScoreChanged -= OnScoreChanged;
        EventsController.OnGameOver -= OnGameOver;
    }

    IEnumerator ScrollCreditsWrapper()
    {
        // wait for a little bit
        yield return new WaitForSeconds(1.0f);

        isScrolling = true;

        // Scrolls until the anchored y reaches 0, so the start position needs a negative y;
        // otherwise the loop ends at once and the game is enabled immediately.
        while (contentWrapper.anchoredPosition.y < 0)
        {
            // Within the last 1440 units the target is forced to turbo (120 × 5 = 600 per second)
            // on every frame, so releasing the pointer there has no lasting effect.
            if (contentWrapper.anchoredPosition.y > -1440)
            {
                targetScrollSpeed = defaultScrollSpeed * turboScroll;
            }

            if (scrollSpeed != targetScrollSpeed)
            {
                // Closes a fixed share of the gap each frame: with deltaTime 1/60 the factor is
                // 0.05, so going from 0 toward 120 the speed is 6 after the first frame.
                scrollSpeed = Mathf.Lerp(scrollSpeed, targetScrollSpeed, 3.0f * Time.deltaTime);
            }

            contentWrapper.anchoredPosition += (Vector2.up * scrollSpeed * Time.deltaTime);
            yield return null;
        }

        isScrolling = false;
        ToggleBubbleGameInteraction(true);
    }

    void ToggleBubbleGameInteraction(bool active)
    {
        bubblesScoreLabel.gameObject.SetActive(active);
        CanvasGroup group = bubblesScoreLabel.GetComponentInParent<CanvasGroup>();
        group.interactable = active;

        if (active)
        {
            EventsController.OnScoreChanged += OnScoreChanged;
            EventsController.OnGameOver += OnGameOver;
        }
    }

    void OnGameOver(int score)
    {
        VCore.get().onMiniGameOver(score);
    }

    void OnScoreChanged(int score)
    {
        VCore.get().onMiniGameNewScore(score);
    }

    #region IPointerDownHandler implementation

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isScrolling)
        {
            // Holding the pointer raises the target to 600 per second, and OnPointerUp drops it
            // back to 120.
            targetScrollSpeed = defaultScrollSpeed * turboScroll;
        }
    }

    #endregion

    #region IPointerUpHandler implementation

    public void OnPointerUp(PointerEventData eventData)
    {
        if (isScrolling)
        {
            targetScrollSpeed = defaultScrollSpeed;
        }
    }

    #endregion


}
