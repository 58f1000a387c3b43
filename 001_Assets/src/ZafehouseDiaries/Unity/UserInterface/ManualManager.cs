/*
 * Builds an in-game manual from text assets under a Manual resources folder and shows it as a
 * table of contents beside one section's title and body. Start reads and sorts the assets, turns
 * each into a SectionData, fills one pooled label per section, and adds a Close label. Clicking a
 * label goes through OnTOCMouseDown, which either closes the manual or cross-fades to that section
 * with LoadSection. Show and Hide fade the panel in and out. While the panel is open, Escape is
 * routed to CloseManual through the interface key queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

using static Dalrolin.Unity.GameObjects;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class ManualManager : Singleton<ManualManager>
    {
        [Serializable]
        public class SectionData
        {
            [SerializeField]
            public string Title;
            [SerializeField, TextArea(80,80)]
            public string Text;
        }

        [SerializeField]
        private Canvas mainCanvas;
        [SerializeField]
        private CanvasGroup mainCanvasGroup;
        [SerializeField]
        private List<TextMeshProUGUI> tocElements;
        [SerializeField]
        private TextMeshProUGUI sectionTitle;
        [SerializeField]
        private TextMeshProUGUI sectionText;

        /// <summary>
        /// Maps each visible table-of-contents label to the section it opens, so a click can be
        /// resolved from the clicked label.
        /// </summary>
        private Dictionary<TextMeshProUGUI, SectionData> compiledSections = new Dictionary<TextMeshProUGUI, SectionData>();
        private TextMeshProUGUI closeElement;

        /// <summary>
        /// The section currently shown. It is set at the start of LoadSection, so clicking the same
        /// label again during the fade is ignored too.
        /// </summary>
        private SectionData lastSection;
        private DG.Tweening.Sequence textTween;

        /// <summary>
        /// Hides every pooled label first so that slots with no section stay hidden.
        /// </summary>
        void Start()
        {
            int count = 0;
            tocElements.ForEach(x => GameObjects.Deactivate(x.gameObject));

            int i = 0;

            var resources = Resources.LoadAll<TextAsset>("Manual");

            // Orders assets by the number before the first ". " in the name. For example, "3.
            // Combat" sorts as 3, while a name that has no number parses as 0 and sorts first.
            var sections = resources.OrderBy(x =>
            {
                var parts = x.name.Split(new [] { ". " }, StringSplitOptions.RemoveEmptyEntries);
                int.TryParse(parts.Length >= 1 ? parts[0] : x.name, out int val);
                return val;
            }).Select(x =>
            {
                SectionData data = new SectionData();
                var parts = x.name.Split(new[] { ". " }, StringSplitOptions.RemoveEmptyEntries);
                // "3. Combat" becomes the title "Combat". A name that has no ". " keeps its whole
                // name as the title.
                data.Title = parts.Length >= 2 ? parts[1] : x.name;
                data.Text = Clean(x.text);
                return data;
            }).ToList();

            // ToList above has already read every asset's text, so unloading here does not affect
            // the built sections.
            foreach (var res in resources)
                Resources.UnloadAsset(res);

            foreach (var section in sections)
            {
                // tocElements must hold at least the section count plus two labels. Otherwise this
                // loop or the close lookup below runs past the list.
                TextMeshProUGUI element = tocElements[count++];
                var ui = element.GetComponent<UIButton>();
                GameObjects.Activate(element.gameObject);
                element.text = section.Title;
                ui.OnMouseButtonDown.AddListener(OnTOCMouseDown);
                compiledSections.Add(element, section);
                ++i;
            }

            // With three sections, the sections fill slots 0 to 2, slot 3 stays hidden, and slot 4
            // becomes Close.
            closeElement = tocElements[i + 1];
            closeElement.text = "<#eee8aa>Close</color>";
            closeElement.GetComponent<UIButton>().OnMouseButtonDown.AddListener(OnTOCMouseDown);
            GameObjects.Activate(closeElement.gameObject);

            GameObjects.Deactivate(mainCanvas.gameObject);
        }

        /// <summary>
        /// Normalises curly single quotes to straight ones and maps the manual's h2 and h3 markers
        /// to TextMeshPro rich-text tags.
        /// </summary>
        private string Clean(string text)
        {
            text = text.Replace("’", "'");
            text = text.Replace("‘", "'");
            text = text.Replace("<h2>", "<#eee8aa><smallcaps><size=28><b>");
            text = text.Replace("</h2>", "</b></size></smallcaps></color>");
            text = text.Replace("<h3>", "<#eee8aa><b>");
            text = text.Replace("</h3>", "</b></color>");

            // Text for the %CUSTOMDIRINFO% placeholder. It shows the custom data path, and adds
            // the alternate path on an "or" line only when one is set.
            string info =  $"<cspace=-0.5><#eee8aa>{Game.CustomDataPath}</color></cspace>";
            string alt = Game.AlternateCustomDataPath;

            if (!string.IsNullOrEmpty(alt))
            {
                info += $"\nor\n<cspace=-0.5><#eee8aa>{alt}</color></cspace>";
            }

            text = text.Replace("%CUSTOMDIRINFO%", info);

            return text;
        }

        /// <summary>
        /// Only labels matter here: a target without a TextMeshProUGUI, or a label not in
        /// compiledSections, is ignored.
        /// </summary>
        private void OnTOCMouseDown(PointerEventData eventData)
        {
            TextMeshProUGUI element = eventData.GetTargetComponent<TextMeshProUGUI>();

            if (element == null)
                return;

            if (element == closeElement)
            {
                CloseManual();
                return;
            }

            if (!compiledSections.TryGetValue(element, out var data))
                return;

            // Skips reloading the section already on screen, which would otherwise replay its
            // fade.
            if (ReferenceEquals(data, lastSection))
                return;

            LoadSection(data);
        }

        /// <summary>
        /// With immediate set, the text is swapped and made fully visible at once. Otherwise it
        /// fades out over 0.2 seconds, swaps the text while hidden, and fades back in over 0.2
        /// seconds.
        /// </summary>
        private void LoadSection(SectionData section, bool immediate = false)
        {
            // Clears any previous sequence in textTween before a new one is built.
            DG.Tweening.TweenUtilities.NullTween(ref textTween);
            CanvasGroup titleCg = sectionTitle.GetComponent<CanvasGroup>();
            CanvasGroup textCg = sectionText.GetComponent<CanvasGroup>();
            lastSection = section;

            if (immediate)
            {
                titleCg.alpha = textCg.alpha = 1f;
                sectionTitle.text = section.Title;
                sectionText.GetComponent<ScrollableTextUIControl>().Text = section.Text;
                return;
            }

            textTween = DG.Tweening.DOTween.Sequence();
            textTween.Append(titleCg.DOFade(0f, 0.2f));
            textTween.Join(textCg.DOFade(0f, 0.2f));
            textTween.AppendCallback(() =>
            {
                sectionTitle.text = section.Title;
                sectionText.GetComponent<ScrollableTextUIControl>().Text = section.Text;
            });
            textTween.Append(titleCg.DOFade(1f, 0.2f));
            textTween.Join(textCg.DOFade(1f, 0.2f));
            // Clearing the field on completion leaves textTween null whenever no fade is in
            // progress.
            textTween.OnComplete(() => textTween = null);
        }

        /// <summary>
        /// Shows the first compiled section without a fade, then fades the panel in over 0.125
        /// seconds. It needs at least one section, because an empty dictionary gives a null Value
        /// and LoadSection reads its Title.
        /// </summary>
        public static void Show()
        {
            var first = Instance.compiledSections.FirstOrDefault();
            Instance.LoadSection(first.Value, true);

            Instance.mainCanvasGroup.alpha = 0f;
            GameObjects.Activate(Instance.mainCanvasGroup.gameObject);
            Instance.mainCanvasGroup.DOFade(1f, 0.125f);
            Dalrolin.Unity.UserInterface.UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, Instance.CloseManual);
        }

        /// <summary>
        /// The Escape handler is removed first so it cannot fire again during the fade-out. The
        /// main menu is told only after the panel is deactivated.
        /// </summary>
        public static void Hide()
        {
            Dalrolin.Unity.UserInterface.UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, Instance.CloseManual);
            Instance.mainCanvasGroup.DOFade(0f, 0.125f).OnComplete(() =>
            {
                GameObjects.Deactivate(Instance.mainCanvasGroup.gameObject);
                MainMenuManager.ReturnFromManual();
            });
        }

        public void OnCloseManualClick()
        {
            CloseManual();
        }

        /// <summary>
        /// Refuses to close and returns false while transitions are running. Otherwise it starts
        /// Hide and returns true.
        /// </summary>
        private bool CloseManual()
        {
            if (TransitionManager.AreTransitionsRunning)
                return false;

            Hide();
            return true;
        }
    }
}
