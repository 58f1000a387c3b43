/*
 * A button that labels one artifact with an optional count and suffix, widens itself to fit that
 * label and shows a sprite for the artifact's kind. ConfigureFromArtifact stores the artifact, and
 * the pointer handlers later use it: entering shows the item details tooltip for that artifact,
 * with overweight false and no extra text. Leaving hides that tooltip with its short delay,
 * whether or not entering showed one.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Templates.Artifacts;
    using Dalrolin.Unity.UserInterface;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using ZafehouseDiaries.Unity.Entities;

    public class ItemEquipBox : UIButton
    {
        [SerializeField] private DalrolinImage icon;
        [SerializeField] private Sprite meleeSprite;
        [SerializeField] private Sprite rangedSprite;
        [SerializeField] private Sprite protectionSprite;
        [SerializeField] private Sprite toolSprite;
        [SerializeField] private TextMeshProUGUI itemName;
        [SerializeField] private float minWidth;

        public ArtifactWorldData Artifact
        {
            get; 
            private set;
        }

        public void ConfigureFromArtifact(ArtifactWorldData artifact, Int32 count, String extraText)
        {
            this.Artifact = artifact;

            // A count of 0 or 1 uses the singular name.
            var name = count <= 1 ? artifact.Name : artifact.PluralName;

            // Example: count 3, Knife/Knives and extraText ' (E)' give '3x Knives (E)'; count 1
            // gives '1x Knife (E)'; count 0 drops the prefix and gives 'Knife (E)'.
            this.itemName.text = count > 0 ?
                String.Format("{0}x {1}{2}", count, name, extraText) :
                String.Format("{0}{1}", name, extraText);

            // Rebuilds the mesh so the width read next matches the new label.
            this.itemName.ForceMeshUpdate();

            var myRectTransform = this.GetComponent<RectTransform>();

            // Width is the label width plus minWidth, with no upper limit; the height is left
            // unchanged.
            myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.minWidth + this.itemName.bounds.size.x);

            // The checks run in order. A protection item never gets a weapon or tool sprite, and a
            // ranged weapon shows the ranged sprite even if it is also a tool. Anything left falls
            // back to melee.
            if (SurvivorManagerGameEntity.Equipment.IsProtectionItem(artifact))
            {
                this.icon.sprite = this.protectionSprite;
            }
            else if (SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(artifact) == SurvivorManagerGameEntity.Equipment.WeaponTypes.Ranged)
            {
                this.icon.sprite = this.rangedSprite;
            }
            else if (artifact.Template.PrimaryCategory == ArtifactCategory.Flags.TOOL)
            {
                this.icon.sprite = this.toolSprite;
            }
            else
            {
                this.icon.sprite = this.meleeSprite;
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // A box that was never configured shows no tooltip.
            if (this.Artifact == null)
            {
                return;
            }

            ItemDetailsTooltip.Show(this.Artifact, false);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            ItemDetailsTooltip.Hide(false);
        }

    }
}
