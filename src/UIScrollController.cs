/*
 * Keeps the selected element of a ScrollRect in view while in key mode. In pointer mode the target
 * is reset to 1, the top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UIScrollController : MonoBehaviour
{
    public Transform layout;
    public float offset;

    private ScrollRect m_ScrollRect;
    private RectTransform m_SelectedRectTransform;

    public float scrollSpeed = 10f;

    private float scrollPos = 1;

    void Start()
    {
        m_ScrollRect = GetComponent<ScrollRect>();
    }

    void LateUpdate()
    {
        if (UIController.SharedInstance().keysInput)
        {
            UpdateScrollToSelected();
        }
        else
        {
            scrollPos = 1;
        }
    }

    void UpdateScrollToSelected()
	{
		if (m_ScrollRect == null)
		{
			return;
		}

		GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
		if (selectedGameObject == null || !selectedGameObject.transform.IsChildOf(transform))
		{
            // Without a selection inside this scroll view, the view eases toward the last target.
            if (scrollPos != m_ScrollRect.verticalNormalizedPosition)
            {
                // The step is scrollSpeed × deltaTime of the remaining distance, about 0.16 at 10
                // and 60 fps, which gives an ease-out.
                m_ScrollRect.verticalNormalizedPosition = Mathf.Lerp(m_ScrollRect.verticalNormalizedPosition, scrollPos, scrollSpeed * Time.deltaTime);
            }
			return;
		}

        m_SelectedRectTransform = selectedGameObject.GetComponent<RectTransform>();

        // Calculate the scroll pos
        float yPos = Mathf.Abs(layout.InverseTransformPoint(m_SelectedRectTransform.position).y);
		float scrollHeight = layout.GetComponent<RectTransform>().rect.height;
        // The position ratio places the element in the lower or upper half, and offset pushes the
        // target further the same way. With a height of 1000 and an offset of 50, yPos 700 gives
        // 0.3, so the target is 1 − 750/1000 = 0.25; yPos 200 gives 1 − 150/1000 = 0.85.
        if (1 - (yPos / scrollHeight) < .5f)
        {
            scrollPos = 1 - ((yPos + offset) / scrollHeight);
        }
        else
        {
            scrollPos = 1 - ((yPos - offset) / scrollHeight);
        }
 
        // Set the scroll pos
        m_ScrollRect.verticalNormalizedPosition =
            Mathf.Lerp(m_ScrollRect.verticalNormalizedPosition, scrollPos, scrollSpeed * Time.deltaTime);


    }

}
