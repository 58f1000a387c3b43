/*
 * Shows a dilemma note with up to three choices, photos for each side and a focus photo, and
 * routes left clicks on them to caller-supplied callbacks. Show wires the click listeners on its
 * first call and activates the decision objects. SetLeftOption, SetRightOption, the optional
 * SetThirdOption and the photo methods fill the note. Photos go into fixed, pre-assigned slots
 * consumed in order. Hide clears the slots, the callbacks and the third option so the next dilemma
 * starts empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using GameObjects = Dalrolin.Unity.GameObjects;
using MouseInputState = Dalrolin.Unity.UserInterface.UserInterfaceObject.MouseInputState;
using TMPro_ClickableTextUIControl = Dalrolin.Unity.UserInterface.TMPro.ClickableTextUIControl;
using WorldControl = Dalrolin.Unity.UserInterface.WorldControl;

namespace ZafehouseDiaries.Unity.Entities
{
    public class DilemmaNoteWorldControl : WorldControl
    {
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI descriptionText;

        [SerializeField]
        private PhotoWorldControl focusPhoto;

        [SerializeField]
        private List<PhotoWorldControl> leftPhotos;
        /// <summary>
        /// Next free slot in leftPhotos; advanced by AddLeftPhoto and set back to 0 only by Reset.
        /// </summary>
        private int leftPhotoIndex;

        [SerializeField]
        private List<PhotoWorldControl> rightPhotos;

        [SerializeField]
        private GameObject cinematicDecisionObjects;

        /// <summary>
        /// Next free slot in rightPhotos; advanced by AddRightPhoto and set back to 0 only by
        /// Reset.
        /// </summary>
        private int rightPhotoIndex;

        #region Left Side (Option 1)

        [SerializeField]
        private TMPro_ClickableTextUIControl leftTextOption;
        private Action leftOptionCallback;

        #endregion

        #region Right Side (Option 2)

        [SerializeField]
        private TMPro_ClickableTextUIControl rightTextOption;
        private Action rightOptionCallback;

        #endregion

        #region Bottom Text (Option 3)

        [SerializeField]
        private TextMeshProUGUI thirdOptionText;
        private Action thirdOptionCallback;

        #endregion

        /// <summary>
        /// Guards Initialise so listeners are added once; without it each Show would add another
        /// set and one click would run a callback several times.
        /// </summary>
        private bool initialised;

        public bool IsDilemmaActive
        {
            // Uses activeSelf, so it reports the object's own flag even if a parent is inactive.
            get { return cinematicDecisionObjects.activeSelf; }
        }

        public string TitleText
        {
            get { return titleText.text; }
            set { titleText.text = value; }
        }

        public string DescriptionText
        {
            get { return descriptionText.text; }
            set { descriptionText.text = value; }
        }

        private void Initialise()
        {
            if (initialised == true)
            {
                return;
            }
            initialised = true;

            // Clicking the focus photo counts as picking the third option.
            focusPhoto.OnMouseDown.AddListener(new UnityAction<PhotoWorldControl, MouseInputState>(OnThirdOptionClicked));
            leftTextOption.OnMouseButtonDown.AddListener(new UnityAction<PointerEventData>(OnLeftOptionClicked));
            rightTextOption.OnMouseButtonDown.AddListener(new UnityAction<PointerEventData>(OnRightOptionClicked));
        }

        private void OnLeftOptionClicked(PointerEventData eventData)
        {
            // Only the left button picks an option; other buttons are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            SideWithLeft();
        }

        private void OnRightOptionClicked(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            SideWithRight();
        }

        private void OnThirdOptionClicked(PhotoWorldControl photo, MouseInputState inputState)
        {
            // MouseInputState is checked for the left button, matching the filter on the text
            // options.
            if (inputState.LeftMouseButton == false)
            {
                return;
            }

            SideWithThird();
        }

        private void SideWithLeft()
        {
            leftOptionCallback();
        }

        private void SideWithRight()
        {
            rightOptionCallback();
        }

        /// <summary>
        /// The third option is optional: with no callback set, the click is only logged.
        /// </summary>
        private void SideWithThird()
        {
            Dalrolin.Unity.Debugging.Log($"[DILEMMA] Third option clicked!",
                Dalrolin.Unity.Debugging.MessageTypes.Default);
            if (thirdOptionCallback == null)
            {
                return;
            }

            thirdOptionCallback();
        }

        /// <summary>
        /// Activates the focus photo even without a third option; clicking it then only logs.
        /// </summary>
        public void SetFocusPhoto(Texture2D image, Vector4 scaleOffset, string text)
        {
            focusPhoto.PhotoImage = image;
            focusPhoto.ScaleOffset = scaleOffset;
            focusPhoto.PhotoText = text;
            GameObjects.Activate(focusPhoto.gameObject);
        }

        /// <summary>
        /// Activates the parent of the text, which holds the third option's visuals, and the focus
        /// photo that serves as its click target.
        /// </summary>
        public void SetThirdOption(string text, Action callback)
        {
            thirdOptionText.text = text;
            thirdOptionCallback = callback;

            GameObjects.Activate(thirdOptionText.transform.parent.gameObject);
            GameObjects.Activate(focusPhoto.gameObject);
        }

        public void SetRightOption(string text, Action callback)
        {
            rightTextOption.Text = text;
            rightOptionCallback = callback;
        }

        /// <summary>
        /// Fills the next right slot; e.g. with three slots, a fourth call throws
        /// IndexOutOfRangeException until Hide resets the index.
        /// </summary>
        public void AddRightPhoto(Texture2D image, Vector4 scaleOffset, string text)
        {
            if (rightPhotoIndex >= rightPhotos.Count)
            {
                throw new IndexOutOfRangeException("Max right photos reached.");
            }
            PhotoWorldControl photo = rightPhotos[rightPhotoIndex++];

            photo.PhotoImage = image;
            photo.ScaleOffset = scaleOffset;
            photo.PhotoText = text;
            GameObjects.Activate(photo.gameObject);
        }

        public void SetLeftOption(string text, Action callback)
        {
            leftTextOption.Text = text;
            leftOptionCallback = callback;
        }

        /// <summary>
        /// Same slot rule as AddRightPhoto, applied to the left list.
        /// </summary>
        public void AddLeftPhoto(Texture2D image, Vector4 scaleOffset, string text)
        {
            if (leftPhotoIndex >= leftPhotos.Count)
            {
                throw new IndexOutOfRangeException("Max left photos reached.");
            }
            PhotoWorldControl photo = leftPhotos[leftPhotoIndex++];

            photo.PhotoImage = image;
            photo.ScaleOffset = scaleOffset;
            photo.PhotoText = text;
            GameObjects.Activate(photo.gameObject);
        }

        /// <summary>
        /// Restores the empty state: slot indices to 0, every photo and the third option hidden,
        /// all callbacks cleared; option texts are left as they were and are overwritten by the
        /// next setters.
        /// </summary>
        private void Reset()
        {
            leftPhotoIndex = 0;
            rightPhotoIndex = 0;

            foreach (PhotoWorldControl photo in leftPhotos)
            {
                GameObjects.Deactivate(photo.gameObject);
            }

            foreach (PhotoWorldControl photo in rightPhotos)
            {
                GameObjects.Deactivate(photo.gameObject);
            }

            GameObjects.Deactivate(focusPhoto.gameObject);

            GameObjects.Deactivate(thirdOptionText.transform.parent.gameObject);

            leftOptionCallback = null;
            rightOptionCallback = null;
            thirdOptionCallback = null;
        }

        /// <summary>
        /// Can be called repeatedly; listeners are added only on the first call.
        /// </summary>
        public void Show()
        {
            Initialise();

            GameObjects.Activate(cinematicDecisionObjects);
        }

        public void Hide()
        {
            // Resets before hiding, so old callbacks cannot fire from a later click and all photo
            // slots are free for the next dilemma.
            Reset();

            GameObjects.Deactivate(cinematicDecisionObjects);
        }
    }
}
