using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Core;
using Dalrolin.Unity;
using TMPro;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Cameras
{
    /// <summary>
    /// Makes the pictures glued into the diary. Each kind of picture has a small set of props in
    /// front of this camera (a polaroid, a row of polaroids, a map on paper, a note, a torn scrap,
    /// a sketch); the props of one kind are shown, dressed with the picture's images and text,
    /// rendered once and read back into a sprite.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class DiaryImageCamera : Singleton<DiaryImageCamera>
    {
        public enum Saturation
        {
            Survivor,
            Dead
        }

        /// <summary>
        /// One photo of a row of polaroids.
        /// </summary>
        public class MultiPolaroidData
        {
            public Texture2D BaseImage;
            public Texture2D Overlay;
            public Saturation Saturation;
            public Vector4 ScaleOffset;
            public string Text;
        }

        /// <summary>
        /// The props of one kind of picture and the size it is rendered at.
        /// </summary>
        [Serializable]
        public class ImageRig
        {
            public GameObject Root;
            public Renderer[] Pictures = new Renderer[0];
            public TMP_Text[] Captions = new TMP_Text[0];
            public int Width = 512;
            public int Height = 512;
        }

        [CacheComponent]
        private Camera imageCamera;

        [SerializeField]
        private ImageRig polaroid = new ImageRig(), multiplePolaroids = new ImageRig(), locationSnapshot = new ImageRig(),
            note = new ImageRig(), dilemmaScrap = new ImageRig(), sketch = new ImageRig();

        /// <summary>
        /// Paper the location maps are printed on, one chosen per map and kept by name so a
        /// rebuilt map gets the same paper; the renderer showing it is the snapshot rig's second
        /// picture.
        /// </summary>
        [SerializeField]
        private Texture2D[] snapshotBackgrounds = new Texture2D[0];

        /// <summary>
        /// Writing paper for notes, chosen and kept by name in the same way; shown on the note
        /// rig's first picture.
        /// </summary>
        [SerializeField]
        private Texture2D[] notePapers = new Texture2D[0];

        /// <summary>
        /// The lines a note can hold; a longer text is cut off there and reported as overflowing.
        /// </summary>
        [SerializeField]
        private int maximumNoteLines = 12;

        private readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        public static Sprite GeneratePolaroid(Texture2D image, Vector4 scaleOffset, string text, Saturation saturation = Saturation.Survivor, Texture2D overlay = null, Texture2D overlay2 = null, Color overlay2Colour = default(Color))
        {
            var rig = Instance.polaroid;
            SetPhoto(rig.Pictures[0], image, scaleOffset, saturation, overlay, overlay2, overlay2Colour);
            rig.Captions[0].text = text;
            return Instance.Render(rig);
        }

        /// <summary>
        /// As many polaroids as the rig has places for are laid out; further photos are left out.
        /// </summary>
        public static Sprite GenerateMultiplePolaroids(List<MultiPolaroidData> polaroids)
        {
            var rig = Instance.multiplePolaroids;
            for (int i = 0; i < rig.Pictures.Length; i++)
            {
                var used = i < polaroids.Count;
                rig.Pictures[i].gameObject.SetActive(used);
                if (i < rig.Captions.Length)
                {
                    rig.Captions[i].gameObject.SetActive(used);
                }
                if (!used)
                {
                    continue;
                }

                var data = polaroids[i];
                SetPhoto(rig.Pictures[i], data.BaseImage, data.ScaleOffset, data.Saturation, data.Overlay, null, default(Color));
                if (i < rig.Captions.Length)
                {
                    rig.Captions[i].text = data.Text;
                }
            }
            return Instance.Render(rig);
        }

        /// <summary>
        /// Prints the map snapshot on paper with the location's address. Without a background name
        /// a paper is chosen at random; the name used comes back with the sprite. The style picks
        /// which of the rig's captions carries the address (location, breach or defence map).
        /// </summary>
        public static System.Collections.Generic.Tuple<Sprite, string> GenerateLocationSnapshot(Texture2D snapshot, Location location, int style, string backgroundTextureName = null)
        {
            var instance = Instance;
            var rig = instance.locationSnapshot;
            var background = FindOrChoose(instance.snapshotBackgrounds, backgroundTextureName);

            SetTexture(rig.Pictures[0], snapshot);
            if (background != null)
            {
                SetTexture(rig.Pictures[1], background);
            }

            for (int i = 0; i < rig.Captions.Length; i++)
            {
                rig.Captions[i].gameObject.SetActive(i == style);
            }
            if (style >= 0 && style < rig.Captions.Length)
            {
                rig.Captions[style].text = location.Address;
            }

            return new System.Collections.Generic.Tuple<Sprite, string>(instance.Render(rig), background != null ? background.name : backgroundTextureName);
        }

        /// <summary>
        /// Writes the note's text on paper. <paramref name="data"/> names the paper of an earlier
        /// build and is null on the first; the paper's name is returned to be kept for the next.
        /// </summary>
        public static string GenerateNote(string text, string data, out Sprite sprite, out bool overflow)
        {
            var instance = Instance;
            var rig = instance.note;
            var paper = FindOrChoose(instance.notePapers, data);
            if (paper != null)
            {
                SetTexture(rig.Pictures[0], paper);
            }

            var caption = rig.Captions[0];
            caption.text = text;
            caption.ForceMeshUpdate();
            overflow = caption.textInfo.lineCount > instance.maximumNoteLines;
            if (overflow)
            {
                caption.UseFixedStartLineAndCount = true;
                caption.StartingLine = 0;
                caption.LineCount = instance.maximumNoteLines;
            }

            sprite = instance.Render(rig);
            caption.UseFixedStartLineAndCount = false;
            return paper != null ? paper.name : data;
        }

        public static Sprite GenerateDilemmaScrap(Texture2D image)
        {
            var rig = Instance.dilemmaScrap;
            SetTexture(rig.Pictures[0], image);
            return Instance.Render(rig);
        }

        public static Sprite GenerateSketch(Texture2D image)
        {
            var rig = Instance.sketch;
            SetTexture(rig.Pictures[0], image);
            return Instance.Render(rig);
        }

        /// <summary>
        /// The texture of that name, or a random one when the name is empty or unknown; null when
        /// there are none.
        /// </summary>
        private static Texture2D FindOrChoose(Texture2D[] textures, string name)
        {
            if (textures.Length == 0)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(name))
            {
                foreach (var texture in textures)
                {
                    if (texture.name == name)
                    {
                        return texture;
                    }
                }
            }
            return textures[Rng.Range(0, textures.Length)];
        }

        private static void SetTexture(Renderer renderer, Texture texture)
        {
            var block = Instance.propertyBlock;
            block.Clear();
            block.AddTexture("_MainTex", texture);
            renderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// A dead survivor's photo is drawn without colour; missing overlays are left clear.
        /// </summary>
        private static void SetPhoto(Renderer renderer, Texture2D image, Vector4 scaleOffset, Saturation saturation, Texture2D overlay, Texture2D overlay2, Color overlay2Colour)
        {
            var block = Instance.propertyBlock;
            block.Clear();
            block.AddTexture("_MainTex", image);
            block.AddVector("_MainTex_ST", scaleOffset);
            block.AddTexture("_OverlayTex", overlay != null ? overlay : Rendering.TransparentTexture);
            block.AddTexture("_Overlay2Tex", overlay2 != null ? overlay2 : Rendering.TransparentTexture);
            block.AddColor("_Overlay2Colour", overlay2Colour);
            block.AddFloat("_Saturation", saturation == Saturation.Dead ? 0f : 1f);
            renderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// Shows only the rig's props, renders them once at the rig's size and reads the pixels
        /// into a new sprite.
        /// </summary>
        private Sprite Render(ImageRig rig)
        {
            foreach (var other in new[] { polaroid, multiplePolaroids, locationSnapshot, note, dilemmaScrap, sketch })
            {
                other.Root.SetActive(other == rig);
            }

            var renderTexture = RenderTexture.GetTemporary(rig.Width, rig.Height, 24, RenderTextureFormat.ARGB32);
            imageCamera.targetTexture = renderTexture;
            imageCamera.enabled = true;
            imageCamera.Render();
            imageCamera.enabled = false;
            imageCamera.targetTexture = null;
            rig.Root.SetActive(false);

            var texture = new Texture2D(rig.Width, rig.Height, TextureFormat.ARGB32, false);
            texture.ReadPixels(renderTexture, new Rect(0, 0, rig.Width, rig.Height), false);
            texture.Apply();
            RenderTexture.ReleaseTemporary(renderTexture);

            return Sprite.Create(texture, new Rect(0, 0, rig.Width, rig.Height), new Vector2(0.5f, 0.5f));
        }
    }
}
