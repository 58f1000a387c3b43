/*
 * Lets the player set a difficulty option's level by clicking one image in a row, where the
 * image's position in the list is cast to `DiffOption.States`. `Configure` binds a `DiffOption`,
 * or deactivates the object when given null. It then writes the option's name and description and
 * calls `UpdateOptionButtons`, which makes the images up to and including the current state opaque
 * and the rest invisible. Hovering an image dims it and shows that state's description in a
 * tooltip. Leaving restores the panel text and the alpha pattern. All handlers do nothing until
 * `Configure` has supplied a non-null option.
 */
using Assets.Scripts.WorldData.Player.DiffOptions;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class DifficultyOptionSelector : UIBehaviourBase
    {
        #region Fields

        [SerializeField]
        private List<Image> optionButtons;

        [SerializeField]
        private TextMeshProUGUI optionTitle;

        [SerializeField]
        private TextMeshProUGUI optionDescription;

        private DiffOption backingDiffOption;

        #endregion

        #region Internal Logic

        /// <summary>
        /// Handlers are registered once, on the images in the list at start, so images added to
        /// `optionButtons` afterwards do not react to the pointer.
        /// </summary>
        private void Start()
        {
            foreach (var image in optionButtons)
            {
                UIInteraction.OnClick(image, OnButtonClick, false);
                UIInteraction.OnEnter(image, OnButtonEnter, false);
                UIInteraction.OnLeave(image, OnButtonLeave, false);
            }
        }

        private void OnButtonClick(PointerEventData eventData)
        {
            // Only left clicks change the state; other buttons are ignored.
            if (!eventData.WasLeftClicked())
            {
                return;
            }
            if(backingDiffOption == null)
            {
                return;
            }
            var image = eventData.GetTargetComponent<Image>();
            if (image == null)
            {
                return;
            }
            // The image's list position is the state ordinal: the first image is state 0, the
            // second state 1, and so on, so the list order must follow the enum order.
            var index = optionButtons.IndexOf(image);
            if (index < 0)
            {
                return;
            }

            // Play click sfx

            UserInterfaceManager.PlayInterfaceClick();

            // Get Diff Option State from click
            var newState = (DiffOption.States)index;

            // Set difficulty option value
            backingDiffOption.State = newState;
            UpdateOptionButtons();
        }

        private void OnButtonEnter(PointerEventData eventData)
        {
            if (backingDiffOption == null)
            {
                return;
            }
            var image = eventData.GetTargetComponent<Image>();
            if (image == null)
            {
                return;
            }
            var index = optionButtons.IndexOf(image);
            if (index < 0)
            {
                return;
            }

            // Make the alpha half;
            image.GetComponent<CanvasGroup>().alpha = 0.5f;

            // Show description window.
            var newState = (DiffOption.States)index;
            // The tooltip title is the lower-cased enum name, and `StateDescriptions` needs an
            // entry for every state an image index can produce.
            GenericTooltip.Show($"Option: {newState.ToString().ToLower()}", backingDiffOption.StateDescriptions[newState]);
        }

        private void OnButtonLeave(PointerEventData eventData)
        {
            if (backingDiffOption == null)
            {
                return;
            }

            // Puts the option's own name and description back once the pointer leaves.
            optionTitle.text = backingDiffOption.Name;
            optionDescription.text = backingDiffOption.Desc;
            GenericTooltip.Hide(false);

            // Reapplies the full or hidden alpha pattern, undoing the 0.5 alpha set on enter.
            UpdateOptionButtons();
        }

        #endregion
        #region Public Methods

        public void UpdateOptionButtons()
        {
            if (backingDiffOption == null)
            {
                return;
            }

            // Adding one turns the zero-based state into a count of lit images: state 2 gives 3,
            // so images 0, 1 and 2 get alpha 1 and every later image gets 0.
            int state = (int)backingDiffOption.State + 1;

            for (int i = 0; i < optionButtons.Count; i++)
            {
                var optionButton = optionButtons[i];

                optionButton.GetComponent<CanvasGroup>().alpha = i < state ? 1f : 0f;
            }
        }

        public void Configure(DiffOption option)
        {
            // Stored before the null check, so a null option also clears the binding and makes
            // every handler return early.
            backingDiffOption = option;

            if(option == null)
            {
                gameObject.Deactivate();
                return;
            }

            gameObject.Activate();

            optionTitle.text = backingDiffOption.Name;
            optionDescription.text = backingDiffOption.Desc;

            UpdateOptionButtons();
        }


        #endregion
    }
}
