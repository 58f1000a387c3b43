namespace Dalrolin.Unity.UserInterface
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Sizing and canvas-space helpers for interface elements.
    /// </summary>
    public static class UI
    {
        public static void SetSizeWithCurrentAnchors(this RectTransform rectTransform, Vector2 size)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }

        public static void SetSizeWithCurrentAnchors(this RectTransform rectTransform, float width, float height)
        {
            SetSizeWithCurrentAnchors(rectTransform, new Vector2(width, height));
        }

        /// <summary>
        /// Makes the rect a square of the given side.
        /// </summary>
        public static void SetSizeWithCurrentAnchors(this RectTransform rectTransform, float size)
        {
            SetSizeWithCurrentAnchors(rectTransform, new Vector2(size, size));
        }

        /// <summary>
        /// The screen point in the local space of the canvas's rect, as used for anchored
        /// positions of elements anchored at the canvas centre.
        /// </summary>
        public static Vector2 ScreenToCanvasPoint(this Canvas canvas, Vector3 screenPoint)
        {
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)canvas.transform, screenPoint, camera, out local);
            return local;
        }

        /// <summary>
        /// Where a point of the 3D scene, seen by the main camera, lies on the canvas.
        /// </summary>
        public static Vector2 WorldToCanvasPoint(this Canvas canvas, Vector3 worldPoint)
        {
            Camera worldCamera = Camera.main;
            Vector3 screenPoint = worldCamera != null ? worldCamera.WorldToScreenPoint(worldPoint) : worldPoint;
            return ScreenToCanvasPoint(canvas, screenPoint);
        }

        /// <summary>
        /// The part of the image's rect the sprite covers: the whole rect, or with preserveAspect
        /// the largest rect of the sprite's ratio that fits, placed by the pivot.
        /// </summary>
        public static Rect GetRenderedSize(this Image image)
        {
            Rect rect = image.rectTransform.rect;
            Sprite sprite = image.overrideSprite;
            if (!image.preserveAspect || sprite == null || sprite.rect.width <= 0f || sprite.rect.height <= 0f || rect.height <= 0f)
            {
                return rect;
            }
            float spriteRatio = sprite.rect.width / sprite.rect.height;
            Vector2 pivot = image.rectTransform.pivot;
            if (spriteRatio > rect.width / rect.height)
            {
                float height = rect.width / spriteRatio;
                rect.y += (rect.height - height) * pivot.y;
                rect.height = height;
            }
            else
            {
                float width = rect.height * spriteRatio;
                rect.x += (rect.width - width) * pivot.x;
                rect.width = width;
            }
            return rect;
        }
    }
}
