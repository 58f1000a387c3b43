/*
 * A modal file picker that lists files from a fixed set of directories, filtered by the extension
 * patterns for the current file mode. It shows the selected file's name and size, and in image
 * mode it loads a preview texture asynchronously. Initialise must run once with the directory
 * paths before use, and it wires each directory's update event, the list box and both buttons.
 * Directory updates and Show only raise a flag, and Update does one Refresh on the next visible
 * frame. Accept passes the chosen file's full path to the callback given to Show; accept, cancel
 * and Escape all close through Hide, which frees the preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrolin;
using Dalrolin.Collections.Generic;
using Dalrolin.IO;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.IO;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// Holds no state until Initialise is called, and the list is only rebuilt while the browser is
    /// visible.
    /// </summary>
    public class FileBrowser : UIBehaviourBase
    {
        // **************************************************
        // Inspector Fields

        [SerializeField]
        private Image imagePreview;
        [SerializeField]
        private ListBox fileContainer;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private TextMeshProUGUI fileInformationText;
        /// <summary>
        /// Selects the extension pattern set that Refresh looks up in fileModeFilters; it can be
        /// changed between calls to Show.
        /// </summary>
        [SerializeField]
        private FileModes fileMode;
        [SerializeField]
        private UIButton acceptButton;
        [SerializeField]
        private UIButton cancelButton;
        // **************************************************
        // Properties

        public FileModes FileMode
        {
            get { return fileMode; }
            set { fileMode = value; }
        }
        /// <summary>
        /// Set by Show and Hide, and checked by Update so that queued refreshes wait while the
        /// browser is hidden.
        /// </summary>
        public bool IsVisible
        {
            get;
            private set;
        }
        public bool Initialised
        {
            get;
            private set;
        }
        
        

        /// <summary>
        /// A second call returns at once, so paths passed later are ignored. A null or empty set
        /// throws. Each path becomes a DirectoryObject whose update event only queues a refresh.
        /// </summary>
        public void Initialise(
            HashSet<string> paths)
        {
            if (Initialised)
            {
                return;
            }

            if (paths == null
                || paths.Count == 0)
            {
                throw new Exception(
                    "Paths cannot be null or empty.");
            }

            foreach (var path in paths)
            {
                var dir = new DirectoryObject(
                    path,
                    true);
                dir.OnDirectoryUpdate += OnDirectoryUpdate;
                directoryBrowsers.Add(dir);
            }
            
            fileContainer.OnListBoxItemSelected.AddListener(
                OnFileSelected);
            
            
            acceptButton.OnMouseButtonDown.AddListener(
                OnAcceptClick);
            cancelButton.OnMouseButtonDown.AddListener(
                OnCancelClick);

            // The preview stays hidden until UpdatePreview receives a texture.
            imagePreview.enabled = false;
            
            Initialised = true;
        }

        /// <summary>
        /// Runs at most one Refresh per frame. While the browser is hidden the flag stays set, so
        /// pending changes are listed on the first visible frame.
        /// </summary>
        private void Update()
        {
            if (IsVisible == false)
            {
                return;
            }

            if (queuedRefresh == false)
            {
                return;
            }

            Refresh();
            queuedRefresh = false;
        }

        private void OnDirectoryUpdate()
        {
            // There may be multiple updates, we will spread them over multiple frames
            queuedRefresh = true;
        }

        private void OnAcceptClick(
            PointerEventData eventData)
        {
            // Clicks with other mouse buttons leave the browser open.
            if (eventData.WasLeftClicked() == false)
            {
                return;
            }

            if (onAcceptCallback != null)
            {
                // With no selection, or a selection that is not a FileInfo, the callback is
                // skipped but the browser still closes.
                if (fileContainer.SelectedOption is FileInfo fileInfo)
                {
                    onAcceptCallback(
                        fileInfo.FullName);
                }
            }
            
            Hide();
        }

        private void OnCancelClick(
            PointerEventData eventData)
        {
            if (eventData.WasLeftClicked() == false)
            {
                return;
            }
            
            Hide();
        }

        private void OnFileSelected(
            string filename,
            object obj)
        {
            // Update the file information for what was selected

            var fileInfo = obj as FileInfo;

            if (FileMode == FileModes.Images
                && imagePreview != null)
            {
                // A pending load for the previous selection is aborted before a new one starts, so
                // only the latest request delivers to UpdatePreview.
                if (textureLoadAborter != null)
                {
                    textureLoadAborter();
                    textureLoadAborter = null;
                }
                
                // A null selection starts no load, so the earlier preview stays shown until
                // another image loads or Hide clears it.
                if (fileInfo != null)
                {
                    // Attempt to load the image...
                    textureLoadAborter = TextureLoader.LoadTextureAsync(
                        fileInfo.FullName,
                        true,
                        UpdatePreview);
                }
            }
            
            if (fileInformationText != null)
            {
                // Update file information
                if (fileInfo != null)
                {
                    // Builds TextMeshPro rich text with the name in bold. N0 adds group separators
                    // in the current culture, so 1234567 prints as "1,234,567" under English
                    // settings.
                    using (var t = SharedStringBuilder.GetSharedStringBuilder())
                    {
                        t.Append("<b>");
                        t.Append(fileInfo.Name);
                        t.Append("</b>");
                        t.AppendLine();
                        var fileSize = fileInfo.Length;
                        var fileSizeString = fileSize.ToString("N0");
                        t.Append("File size: ");
                        t.Append(fileSizeString);
                        t.Append(" bytes");
                        t.AppendLine();

                        fileInformationText.text = t.ToString();
                    }
                }
                else
                {
                    fileInformationText.text = "";
                }
            }
        }

        /// <summary>
        /// Owns both the sprite and its texture, and both are destroyed together when replaced or
        /// on Hide.
        /// </summary>
        private Sprite previewSprite;
        private bool queuedRefresh;
        /// <summary>
        /// Holds the abort action returned by LoadTextureAsync. It is non-null only while a load is
        /// pending.
        /// </summary>
        private Action textureLoadAborter;

        /// <summary>
        /// Called by the texture loader when a load finishes. The Image's sprite is cleared before
        /// the old sprite and texture are destroyed, so the Image never points at a destroyed
        /// object. A null texture leaves the preview disabled.
        /// </summary>
        private void UpdatePreview(
            Texture2D texture)
        {
            if (imagePreview != null)
            {
                imagePreview.sprite = null;
                
                if (previewSprite != null)
                {
                    Object.DestroyImmediate(previewSprite.texture);
                    Object.DestroyImmediate(previewSprite);
                    previewSprite = null;
                }


                if (texture != null)
                {
                    // The sprite covers the whole texture and has a centred pivot.
                    previewSprite = Sprite.Create(
                        texture,
                        new Rect(
                            0f,
                            0f,
                            texture.width,
                            texture.height),
                        new Vector2(
                            0.5f,
                            0.5f));

                    imagePreview.sprite = previewSprite;
                }

                imagePreview.enabled = previewSprite != null;
                // The load has finished, so there is nothing left to abort.
                textureLoadAborter = null;
            }
        }

        /// <summary>
        /// Returns one entry per DirectoryObject, in HashSet enumeration order.
        /// </summary>
        public List<string> WorkingDirectories
        {
            get
            {
                if (directoryBrowsers.Count == 0)
                {
                    return new List<string>();
                }

                var workingDirectories = directoryBrowsers
                    .Select(x => x.WorkingDirectory);
                return workingDirectories.ToList();
            }
        }

        /// <summary>
        /// Counts the files gathered by the last Refresh, and stays 0 until the first one.
        /// </summary>
        public int FileCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Builds the mode-to-pattern table on first use. Every directory then appends its matches
        /// for each pattern into one pooled list. For example, Images mode with two directories
        /// makes 3×2 GetFiles calls.
        /// </summary>
        public void Refresh()
        {
            if (fileModeFilters.Count == 0)
            {// Lazy init
                fileModeFilters.Add(
                    FileModes.All,
                    new[] { "*.*" });
                fileModeFilters.Add(
                    FileModes.Images,
                    new[] { "*.jpg", "*.jpeg", "*.png" });
                fileModeFilters.Add(
                    FileModes.Sounds,
                    new[] { "*.ogg", "*.wav" });
            }
            
            var filter = fileModeFilters[fileMode];

            using (var fileInfos = PooledList<FileInfo>.GetFreeCollection())
            {
                if (filter.Length == 0)
                {
                    // "*.*"
                    foreach (var directoryBrowser in directoryBrowsers)
                    {
                        directoryBrowser.GetFiles(
                            "*.*",
                            fileInfos);
                    }
                }
                else
                {
                    for (var i = 0; i < filter.Length; i++)
                    {
                        foreach (var directoryBrowser in directoryBrowsers)
                        {
                            directoryBrowser.GetFiles(
                                filter[i], 
                                fileInfos);
                        }
                    }
                }

                // Sorting is by file name only, so files with the same name from different
                // directories sit next to each other.
                using (var orderedFileInfos = fileInfos.OrderBy(x => x.Name))
                {
                    // List entries are labelled by name but carry the FileInfo object, which
                    // OnFileSelected and OnAcceptClick read back.
                    fileContainer.UpdateListBox(
                        orderedFileInfos.ToList(),
                        x => x.Name);
                }
                FileCount = fileInfos.Count;
            }
        }

        /// <summary>
        /// Registers Hide for Escape, stores the callback and shows the UI. The queued refresh
        /// fills the list on the next Update.
        /// </summary>
        public void Show(
            Action<string> onAcceptFile)
        {
            UserInterfaceManager.AddToKeyQueue(
                KeyCode.Escape,
                Hide,
                false);

            this.onAcceptCallback = onAcceptFile;

            if (background != null)
            {
                background.Activate();
            }

            gameObject.Activate();

            IsVisible = true;
            OnDirectoryUpdate();
        }

        /// <summary>
        /// Takes this bool-returning form because it is registered with the Escape key queue; it
        /// always returns true. It is safe to call when already hidden, and it drops the callback
        /// so a later accept cannot reach the old caller.
        /// </summary>
        public bool Hide()
        {
            UserInterfaceManager.RemoveFromKeyQueue(
                KeyCode.Escape,
                Hide);

            onAcceptCallback = null;
            
            if (background != null)
            {
                background.Deactivate();
            }

            gameObject.Deactivate();
            IsVisible = false;

            // The pending load is aborted and the preview sprite and texture are destroyed, so
            // closing holds no preview resources.
            if (textureLoadAborter != null)
            {
                textureLoadAborter();
                textureLoadAborter = null;
            }
            
            if (previewSprite != null)
            {
                Object.DestroyImmediate(previewSprite.texture);
                Object.DestroyImmediate(previewSprite);
                previewSprite = null;
            }

            imagePreview.sprite = null;
            fileInformationText.text = "";
            // Clearing the selection means the next Show starts with no file chosen.
            fileContainer.SelectedOption = null;

            return true;
        }

        
        private Action<string> onAcceptCallback;

        /// <summary>
        /// Filled only by Initialise, and read by Refresh and WorkingDirectories.
        /// </summary>
        private HashSet<DirectoryObject> directoryBrowsers = new HashSet<DirectoryObject>();
        /// <summary>
        /// Stays empty until the first Refresh fills it.
        /// </summary>
        private EnumDictionary<FileModes, string[]> fileModeFilters = new EnumDictionary<FileModes, string[]>();
        
        public enum FileModes 
        {
            All,
            Images,
            Sounds
        }
    }
}
