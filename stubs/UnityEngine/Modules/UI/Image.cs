// Stand-in for UnityEngine.UI.Image and RawImage (engine UI module): they keep their sprite or
// texture and settings and build their quads; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Sprites;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;
        Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } }
        }

        /// <summary>Shown instead of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set { if (m_OverrideSprite != value) { m_OverrideSprite = value; SetAllDirty(); } }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { if (m_PreserveAspect != value) { m_PreserveAspect = value; SetVerticesDirty(); } }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { value = Mathf.Clamp01(value); if (m_FillAmount != value) { m_FillAmount = value; SetVerticesDirty(); } }
        }

        public override Texture mainTexture
        {
            // With no sprite this gives the white texture even when the material has a main
            // texture, unlike Unity's Image, which returns the material's texture first.
            get { var s = overrideSprite; return s != null && s.texture != null ? s.texture : base.mainTexture; }
        }

        /// <summary>One quad showing the sprite, fitted inside the rect at the sprite's ratio when preserveAspect is set.</summary>
        protected override void OnFillVBO(List<UIVertex> vbo)
        {
            var s = overrideSprite;
            var r = GetPixelAdjustedRect();
            if (s != null && preserveAspect && s.rect.width > 0f && s.rect.height > 0f && r.height > 0f)
            {
                float spriteRatio = s.rect.width / s.rect.height, rectRatio = r.width / r.height;
                var pivot = rectTransform.pivot;
                if (spriteRatio > rectRatio)
                {
                    float old = r.height;
                    r.height = r.width / spriteRatio;
                    r.y += (old - r.height) * pivot.y;
                }
                else
                {
                    float old = r.width;
                    r.width = r.height * spriteRatio;
                    r.x += (old - r.width) * pivot.x;
                }
            }
            // There is no image type here, so every image is drawn as one whole quad; fillAmount
            // is kept but never trims it, unlike a Filled image in Unity.
            AddQuad(vbo, new Vector4(r.x, r.y, r.xMax, r.yMax), s != null ? DataUtility.GetOuterUV(s) : new Vector4(0f, 0f, 1f, 1f), color);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { if (m_Texture != value) { m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { if (m_UVRect != value) { m_UVRect = value; SetVerticesDirty(); } }
        }

        public override Texture mainTexture { get { return m_Texture != null ? m_Texture : base.mainTexture; } }

        protected override void OnFillVBO(List<UIVertex> vbo)
        {
            var r = GetPixelAdjustedRect();
            AddQuad(vbo, new Vector4(r.x, r.y, r.xMax, r.yMax), new Vector4(m_UVRect.xMin, m_UVRect.yMin, m_UVRect.xMax, m_UVRect.yMax), color);
        }
    }
}
