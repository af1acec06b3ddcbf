using UnityEngine;

namespace MiniBubbles
{
    /// <summary>
    /// These helpers read and write sizeDelta, which equals the real size only when the anchors
    /// coincide; with stretched anchors it is an offset.
    /// </summary>
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Sets the width of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="width">The width to set.</param>
        public static void SetWidth(this RectTransform trans, float width)
        {
            // Keeps the current height, so only the width changes.
            trans.sizeDelta = new Vector2(width, trans.GetHeight());
        }

        /// <summary>
        /// Returns the width of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <returns>The width.</returns>
        public static float GetWidth(this RectTransform trans)
        {
            return trans.sizeDelta.x;
        }

        /// <summary>
        /// Sets the height of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="height">The height to set.</param>
        public static void SetHeight(this RectTransform trans, float height)
        {
            // Keeps the current width, so only the height changes.
            trans.sizeDelta = new Vector2(trans.GetWidth(), height);
        }

        /// <summary>
        /// Returns the height of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <returns>The height.</returns>
        public static float GetHeight(this RectTransform trans)
        {
            return trans.sizeDelta.y;
        }

        /// <summary>
        /// Sets the size of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="size">The size to set.</param>
        public static void SetSize(this RectTransform trans, Vector2 size)
        {
            trans.sizeDelta = size;
        }

        /// <summary>
        /// Returns the size of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <returns>The size.</returns>
        public static Vector2 GetSize(this RectTransform trans)
        {
            return trans.sizeDelta;
        }

        /// <summary>
        /// Sets the min anchor of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="x">The x-value to set.</param>
        /// <param name="y">The y-value to set.</param>
        public static void SetMinAnchor(this RectTransform trans, float x, float y)
        {
            trans.anchorMin = new Vector2(x, y);
        }

        /// <summary>
        /// Sets the max anchor of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="x">The x-value to set.</param>
        /// <param name="y">The y-value to set.</param>
        public static void SetMaxAnchor(this RectTransform trans, float x, float y)
        {
            trans.anchorMax = new Vector2(x, y);
        }
        
        /// <summary>
        /// Sets the pivot of the given <see cref="RectTransform"/>.
        /// </summary>
        /// <param name="x">The x-value to set.</param>
        /// <param name="y">The y-value to set.</param>
        public static void SetPivot(this RectTransform trans, float x, float y)
        {
            trans.pivot = new Vector2(x, y);
        }
    }
}
