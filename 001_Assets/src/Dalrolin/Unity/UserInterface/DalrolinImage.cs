namespace Dalrolin.Unity.UserInterface
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// An image that can be drawn as disabled: its vertices then carry the grey of the colour's
    /// brightness at half its alpha, while <see cref="Graphic.color"/> keeps the colour set.
    /// </summary>
    public class DalrolinImage : Image
    {
        private bool showAsDisabled;

        public bool ShowAsDisabled
        {
            get { return showAsDisabled; }
            set
            {
                if (showAsDisabled != value)
                {
                    showAsDisabled = value;
                    SetVerticesDirty();
                }
            }
        }

        protected override void OnFillVBO(List<UIVertex> vbo)
        {
            int first = vbo.Count;
            base.OnFillVBO(vbo);
            if (!showAsDisabled)
            {
                return;
            }
            for (int i = first; i < vbo.Count; i++)
            {
                UIVertex vertex = vbo[i];
                Color colour = vertex.color;
                float grey = 0.299f * colour.r + 0.587f * colour.g + 0.114f * colour.b;
                vertex.color = new Color(grey, grey, grey, colour.a * 0.5f);
                vbo[i] = vertex;
            }
        }
    }
}
