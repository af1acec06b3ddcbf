/*
 * Drives the game's palette: each ColorSet in palette holds background, tile, UI and gradient
 * colors, and activeSet marks the one in use. ResetColorSet and ActivateNextColorSet change
 * activeSet, then start an ApplyColorSet coroutine that blends the background and tile shader
 * colors from the previous set to the new one over transition seconds. The UI and gradient getters
 * read the active set directly, with no blending.
 */
using System;
using UnityEngine;
using System.Collections;

public class ColorController : MonoBehaviour {

    public Material backgroundMaterial;
    public Material tileMaterial;
    public Material goldTileMaterial;

    [Serializable]
    public struct ColorSet {
        public Color backgroundA;
        public Color backgroundB;

        public Color tilesA;
        public Color tilesB;
        public Color tilesC;

        public Color uiElements;

        public Color BgGradientA;
        public Color BgGradientB;
    }
    /// <summary>
    /// Must not be empty, because every method indexes it by activeSet.
    /// </summary>
    public ColorSet[] palette;

    public bool cycleColors = true;
    public float transition = 1.8f;

    private int activeSet = 0;

    private static ColorController instance;
    public static ColorController Instance
    {
        get
        {
            if (instance == null) {
                // Resolved lazily through GameController rather than assigned here, so it depends
                // on GameController.Instance having colorController set.
                instance = GameController.Instance.colorController;
            }
            return instance;
        }
    }

    void Start() {
    }
    /// <summary>
    /// An out-of-range startFrom, negative included, leaves activeSet unchanged, so the call just
    /// reapplies the current set. With animated false the duration passed is 0, which ApplyColorSet
    /// applies in a single frame.
    /// </summary>
    public void ResetColorSet(bool animated = true, int startFrom = 0) {
        int prevSet = activeSet;
        if (startFrom >= 0 && startFrom < palette.Length) {
            activeSet = startFrom;
        }
        StartCoroutine( ApplyColorSet(palette[prevSet], palette[activeSet] ,animated ? transition: 0));
    }

    public int ActivateNextColorSet() {
        // With cycling off, the current index is returned and no transition starts.
        if (cycleColors == false) {
            return activeSet;
        }
        int prevSet = activeSet;
        // Wraps around: with 4 sets, index 3 advances to 0.
        activeSet = (activeSet + 1) % palette.Length;
        StartCoroutine( ApplyColorSet(palette[prevSet], palette[activeSet], transition) );
        return activeSet;
    }
    /// <summary>
    /// Must be run through StartCoroutine. After the delay it advances the set and stores the index
    /// in LevelController, which InitializeScene later reads back with GetColorIndex.
    /// </summary>
    public IEnumerator ActivateNextSetDelayed(float delay) {
        yield return new WaitForSeconds(delay);
        int active = ActivateNextColorSet();
        LevelController.Instance.SetColorIndex(active);
    }

    IEnumerator CycleColors(float period) {
        while (true) {
            yield return new WaitForSeconds(period);
            ActivateNextColorSet();
        }
    }

    IEnumerator ApplyColorSet(ColorSet fromSet, ColorSet toSet, float duration) {
        float elapsed = 0;
        while(true) {
            elapsed += Time.deltaTime;
            // Durations under 0.1 s use t = 1.1, so the first frame writes the target colors
            // (Color.Lerp clamps t to 1) and the loop ends. Otherwise t grows each frame; 1.8 s at
            // 60 fps takes about 108 frames.
            float t = ( duration < 0.1f ) ? 1.1f: ( elapsed / duration );
            backgroundMaterial.SetColor("_ColorA", Color.Lerp(fromSet.backgroundA, toSet.backgroundA, t) );
            backgroundMaterial.SetColor("_ColorB", Color.Lerp(fromSet.backgroundB, toSet.backgroundB, t) );

            tileMaterial.SetColor("_ColorA", Color.Lerp(fromSet.tilesA, toSet.tilesA, t));
            tileMaterial.SetColor("_ColorB", Color.Lerp(fromSet.tilesB, toSet.tilesB, t));
            tileMaterial.SetColor("_ColorC", Color.Lerp(fromSet.tilesC, toSet.tilesC, t));

            // The loop exits only once t exceeds 1, so the frame that writes the fully clamped
            // target colors always runs first.
            if (t > 1.0f) {
                break;
            }
            yield return null;
        }
    }

    public Color GetUiColor() {
        return palette[activeSet].uiElements;
    }

    public Color GetHeaderColor() {
        // Returns the UI color with its alpha replaced by HeaderAlpha, 0.1 by default.
        Color col = palette[activeSet].uiElements;
        col.a = HeaderAlpha;
        return col;
    }

    public Color GetBgGradientColorA() {
        return palette[activeSet].BgGradientA;
    }

    public Color GetBgGradientColorB() {
        return palette[activeSet].BgGradientB;
    }

    [Range(0, 1)]
    public float HeaderAlpha = 0.1f;
	[Range(0, 1)]
	public float BgGradientAlpha = 0.5f;

    public void SetBackgroundGradientScale(float aspect)
    {
		float scale = 1.0f;
		// Only wide aspects scale the gradient: 0.75 gives 1.0, 1.2 gives 1.2 and 2.0 is capped at
		// 1.5.
		if (aspect > 1.0f) {
			scale = Mathf.Clamp(aspect, 1.0f, 1.5f);
		}
        backgroundMaterial.SetFloat("_GradientScale", scale);
    }

}
