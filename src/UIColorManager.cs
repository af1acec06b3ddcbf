/*
 * Colours an Image or Text from ColorController by role when enabled: the default UI colour, the
 * header colour, or the first background gradient colour. A customAlpha above zero overrides the
 * colour's alpha. Each Image gets its own copy of its material in Awake, with _Alpha starting at
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIColorManager : MonoBehaviour
{
    public UiTypes uiType;

    public enum UiTypes { Default, Background, Header }

    [Range(0.0f, 1.0f)]
    public float customAlpha;

    Image img;
    Text txt;

	void Awake()
    {
        if (img == null) 
			img = transform.GetComponent<Image>();
        if (txt == null) 
			txt = transform.GetComponent<Text>();

        if (img != null)
        {
            Shader origMatShader = img.material.shader;

            // A separate material per object, so setting _Alpha or gradient colours here does not
            // change other images that share the original material.
            img.material = new Material(origMatShader);
            img.material.SetFloat("_Alpha", 0f);
        }
	}

	void OnEnable()
	{
        if (uiType == UiTypes.Default) SetUiColor();
        if (uiType == UiTypes.Header) SetUiHeaderColor();
        if (uiType == UiTypes.Background) SetUiBgColor();
	}

    CanvasGroup alphaGroup;
    IEnumerator UpdateBgGradientAlpha()
    {
        //we need to find the canvas group controlling alpha on this screen
        yield return null;

        // Runs one frame after starting, then finds the canvas group on the parent screen.
        if (alphaGroup == null) alphaGroup = GetComponentInParent<UIScreen>().GetComponent<CanvasGroup>();

        if (alphaGroup == null) yield break;

        // A customAlpha of zero means the gradient alpha is taken from ColorController instead.
        if (customAlpha == 0) customAlpha = ColorController.Instance.BgGradientAlpha;

        float lastAlphaGroup = 0f;

        while (true)
        {
            // Whenever the group alpha changes, the material alpha becomes customAlpha × group
            // alpha one frame later; for example, 0.5 × 0.4 gives 0.2. The loop runs until the
            // object is disabled.
            while (alphaGroup.alpha != lastAlphaGroup)
            {
                lastAlphaGroup = alphaGroup.alpha;
                yield return null;

                img.material.SetFloat("_Alpha", customAlpha * alphaGroup.alpha);
            }

            lastAlphaGroup = alphaGroup.alpha;
            yield return null;
        }
    }

	void SetUiColor()
	{
        Color col = ColorController.Instance.GetUiColor();

        // At zero, the colour keeps its own alpha.
        if (customAlpha > 0) col.a = customAlpha;

        if (img != null) img.color = col;
        if (txt != null) txt.color = col;
    }

    void SetUiBgColor()
    {
        if (img == null) return;

        Color col = ColorController.Instance.GetBgGradientColorA();

        if (customAlpha > 0) col.a = customAlpha;

        img.color = col;
    }

    void SetUiHeaderColor()
    {
        if (img == null) return;

        Color col = ColorController.Instance.GetHeaderColor();

        if (customAlpha > 0) col.a = customAlpha;

        img.color = col;
    }

    void SetUiBgGradient()
    {
        if (img == null) return;

        Color gradA = ColorController.Instance.GetBgGradientColorA();
        Color gradB = ColorController.Instance.GetBgGradientColorB();
        
        img.material.SetColor("_ColorA", gradA);
        img.material.SetColor("_ColorB", gradB);
    }

    void OnDisable()
    {
        // Stops any alpha-tracking loop while the object is hidden.
        StopAllCoroutines();
    }

    // The material made in Awake is this object's own and goes with it.
    void OnDestroy()
    {
        if (img != null) Destroy(img.material);
    }

}
