/*
 * Provides the base view for one list box row, which ComplexListBox shows, hides, positions its
 * selector over and configures with a referenced object. Subclasses override
 * ConfigureFromObjectReference to draw the object and GetElementSelector to return the graphic
 * that receives clicks and hovers.
 */
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class ComplexListBoxElement : UIBehaviourBase
    {
        private RectTransform rectTransform;
        /// <summary>
        /// The component is fetched on first access and cached after that.
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                {
                    this.rectTransform = GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }

        public virtual Vector3 GetSelectionHighlightPosition()
        {
            return this.RectTransform.anchoredPosition;
        }

        public virtual bool ConfigureFromObjectReference(object reference)
        {
            return false;
        }

        public virtual Graphic GetElementSelector()
        {
            // ComplexListBox calls this on every element during setup, so any element used in a
            // list box must override it.
            throw new NotImplementedException("Element does not have a selector!");
        }

        public virtual void ShowElement()
        {
            GameObjects.Activate(this.gameObject);
        }

        public virtual void HideElement()
        {
            GameObjects.Deactivate(this.gameObject);
        }
    }
}
