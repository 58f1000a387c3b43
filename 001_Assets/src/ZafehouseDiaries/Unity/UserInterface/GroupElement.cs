/*
 * A list box row that shows a custom group's name and one portrait slot per configured photo
 * object, each slot holding a survivor's picture and name. Setup runs lazily on Start or on the
 * first override call, and it wraps each photo's "Photo" RawImage and "Name" text in a
 * SurvivorElement. Each slot gets its own copy of the material, so the per-survivor scale and
 * offset set on one slot leave the others unchanged. ConfigureFromObjectReference first resets
 * every slot to a grey question-mark placeholder, then fills slots in order from the group's
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Dalrolin;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class GroupElement : ComplexListBoxElement
    {
        [SerializeField]
        private TextMeshProUGUI groupName;
        [SerializeField]
        private List<RawImage> survivorPhotos;
        [SerializeField]
        private Image selector;
        [SerializeField]
        private Sprite questionMark;
        
        private List<SurvivorElement> survivorElements;
        private bool initialised;

        private void Start()
        {
            Initialise();
        }

        /// <summary>
        /// Guarded by a flag. Start and every override call it, so the overrides work even if the
        /// list box calls them before Start has run.
        /// </summary>
        private void Initialise()
        {
            if (initialised)
            {
                return;
            }
            
            // The capacity of 5 is only an initial size; one element is made for each entry in
            // survivorPhotos.
            survivorElements = new List<SurvivorElement>(5);
            foreach (var sp in survivorPhotos)
            {
                var photo = sp;
                // Children are matched by exact GameObject name, and inactive children are
                // included.
                var image = photo
                    .GetComponentsInChildren<RawImage>(true)
                    .FirstOrDefault(x => x.gameObject.name == "Photo");
                var textMesh = photo
                    .GetComponentsInChildren<TextMeshProUGUI>(true)
                    .FirstOrDefault(x => x.gameObject.name == "Name");
                var survivor = new SurvivorElement(
                    photo.gameObject,
                    image,
                    textMesh);
                survivorElements.Add(survivor);
                survivor.Clear(this.questionMark.texture);
            }
            
            initialised = true;
        }

        public override Graphic GetElementSelector()
        {
            Initialise();
            return selector;
        }

        public override bool ConfigureFromObjectReference(
            object reference)
        {
            Initialise();
            
            // Any reference that is not a CustomGroupData is treated like null: the name is
            // cleared and false is returned, with all slots already reset.
            var group = reference as CustomContentDirector.GroupEditor.CustomGroupData;
            int i;
            
            //We also want to clear all the survivors first.
            foreach (var se in survivorElements)
            {
                se.Clear(this.questionMark.texture);
            }
            
            if (group == null)
            {
                groupName.text = "";
                return false;
            }
            
            
                        
            groupName.text = group.Name;
            
            i = 0;
            // Null members are skipped without using a slot. For example, members [A, null, B]
            // fill slots 0 and 1, and the rest keep the placeholder.
            foreach (var h in group)
            {
                var elem = survivorElements[i];
                if (h == null)
                {
                    continue;
                }

                elem.Set(h.AgentCreator.AgentInProgress);
                i++;
            }
            
            return true;
        }

        public override Vector3 GetSelectionHighlightPosition()
        {
            Initialise();
            
            // The highlight sits at the row's anchored position moved 0.9 units to the left.
            var nPosition = this.RectTransform.anchoredPosition;
            nPosition.x -= 0.9f;
            return nPosition;
        }

        private class SurvivorElement
        {
            public readonly GameObject Parent;
            public readonly RawImage Portrait;
            public readonly TextMeshProUGUI TextMesh;

            public SurvivorElement(
                GameObject parent,
                RawImage portrait,
                TextMeshProUGUI textMesh)
            {
                Parent = parent;
                this.Portrait = portrait;
                // The copied material lets SetVector on _ScaleOffset change this slot only.
                this.Portrait.material =
                    UnityEngine.Object.Instantiate(portrait.material) as Material;
                this.TextMesh = textMesh;
            }

            /// <summary>
            /// Fetches the texture and scale-offset from PortraitDirector. A white tint shows the
            /// texture unaltered, and the name comes from ParseSurvivorUIName.
            /// </summary>
            public void Set(AgentWorldData agent)
            {
                PortraitDirector.GetPortraitForAgent(
                    agent,
                    false,
                    out var texture,
                    out var scaleOffset);
                this.Portrait.color = Color.white;
                this.Portrait.texture = texture;
                this.Portrait.material.SetVector("_ScaleOffset", scaleOffset);
                this.TextMesh.text = SurvivorManagerGameEntity.ParseSurvivorUIName(
                    agent,
                    true);
            }

            public void Clear(Texture2D clearTexture)
            {
                // The placeholder is tinted grey at 72/255 (about 0.28) per channel, with the
                // default portrait scale-offset and no name.
                this.Portrait.color = new Color(72f / 255f, 72f / 255f, 72f / 255f);
                this.Portrait.texture = clearTexture;
                this.Portrait.material.SetVector("_ScaleOffset", PortraitDirector.DefaultPortraitScaleOffset);
                this.TextMesh.text = "";
            }
        }
    }
}
