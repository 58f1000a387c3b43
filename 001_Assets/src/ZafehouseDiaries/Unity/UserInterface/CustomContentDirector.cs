/*
 * Runs the custom content screens for survivors, occupations, items and groups: one singleton
 * hosts four serialisable editor panels that share a global button bar, a message popup, a file
 * browser and a cache of imported sounds. Each panel wraps templates or agents in small data
 * objects holding a creator, copies the selected one into widgets in its UpdateUI, and saves
 * through the creator as soon as an edit passes validation. A flag stops widget events raised
 * during a redraw from counting as edits. Closing a panel returns to the selection menu, which
 * rewrites the custom module file and reloads the templates for the next refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Orders;
using Vectrosity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.IO;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Assets.Scripts.WorldData.Artifacts;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.Directors;
using Assets.Scripts.WorldData.Templates.Misc;
using RelationshipStates = Assets.Scripts.WorldData.Player.SocialData.RelationshipStates;

namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// The nested editor classes call the static helpers here (ShowGlobalMenu, ShowMessage,
    /// StripCloneNumber and the rest) without qualification, since they are static members of the
    /// enclosing type. Each helper reaches its widgets through Instance, so the singleton must
    /// exist before any editor runs.
    /// </summary>
    public class CustomContentDirector : Singleton<CustomContentDirector>
    {
        /// <summary>
        /// Serialised as a plain field of the director, so its widget references are set in the
        /// inspector but it gets no Unity callbacks of its own. Show therefore runs Initialise
        /// before any listener is needed.
        /// </summary>
        [Serializable]
        public class ItemEditor
        {
            /// <summary>
            /// Pairs an artifact template with the creator that edits it. Built-in templates are
            /// wrapped with IsCustom false: they can be viewed and cloned, but every edit handler
            /// returns early for them, and only custom entries are saved, deleted or given photos
            /// and sounds.
            /// </summary>
            public class CustomArtifactData
            {
                public CustomArtifactCreator ArtifactCreator { get; private set; }
                public ArtifactTemplate BackingArtifactTemplate { get; private set; }
                public bool IsCustom { get; private set; }
                /// <summary>
                /// An item counts as a melee weapon when its base bonuses include COMBAT and
                /// exclude SNIPING. COMBAT alone gives true, COMBAT together with SNIPING gives
                /// false, and no COMBAT gives false whatever else is present.
                /// </summary>
                public bool IsMeleeWeapon
                {
                    get
                    {
                        if (!BackingArtifactTemplate.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.COMBAT))
                        {
                            return false;
                        }
                        if (BackingArtifactTemplate.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING))
                        {
                            return false;
                        }
                        return true;
                    }
                }
                public bool IsProtectionGear { get { return BackingArtifactTemplate.PrimaryCategory == ArtifactCategory.Flags.PROTECTION; } }
                public CustomArtifactData(ArtifactTemplate template, CustomArtifactCreator creator, bool isCustom)
                {
                    ArtifactCreator = creator;
                    BackingArtifactTemplate = template;
                    IsCustom = isCustom;
                }
                public string ArtifactName => BackingArtifactTemplate.Name;
                /// <summary>
                /// Starts null for wrappers built from templates and is filled lazily from
                /// PhotoFilename by UpdateSoundImageEditingUI. DestroyCustomAssetIfUnused compares
                /// this reference against every survivor and item photo before a texture is
                /// released.
                /// </summary>
                public Texture2D PhotoTexture;
                /// <summary>
                /// Drops the photo only for custom items that have one. The item passes itself as
                /// the excluded item, so its own reference does not count as a use, and the texture
                /// is unregistered unless another survivor or custom item still shows it.
                /// PhotoFilename on the in-progress artifact is cleared too, but nothing is written
                /// until the caller runs Save.
                /// </summary>
                public void ClearCustomPhotoBackingData()
                {
                    if (PhotoTexture == null)
                        return;
                    if (!IsCustom)
                        return;

                    DestroyCustomAssetIfUnused(PhotoTexture, null, this);
                    PhotoTexture = null;

                    if (ArtifactCreator != null && ArtifactCreator.ArtifactInProgress != null)
                    {
                        ArtifactCreator.ArtifactInProgress.PhotoFilename = null;
                    }
                }
                /// <summary>
                /// The creator removes the stored artifact first and is then dropped, so when
                /// ClearCustomPhotoBackingData runs it can no longer reach PhotoFilename and only
                /// releases the texture. OnDeleteMouseDown removes the entry from the list before
                /// calling this, which keeps it out of the photo usage scan.
                /// </summary>
                public void Delete()
                {
                    if (!IsCustom)
                        return;

                    ArtifactCreator.DeleteCustomArtifact();
                    ArtifactCreator = null;
                    BackingArtifactTemplate = null;

                    ClearCustomPhotoBackingData();
                }
                /// <summary>
                /// Does nothing once Delete has dropped the creator. Every accepted edit in the
                /// item editor ends with this call, so closing the editor needs no separate save
                /// step.
                /// </summary>
                public void Save()
                {
                    if (ArtifactCreator != null)
                        ArtifactCreator.SaveCustomArtifact();
                }
            }
            [SerializeField] private CanvasGroup editorContainer;
            [SerializeField] private GameObject itemEditingContainer;
            [SerializeField] private GameObject imageSoundEditingContainer;
            [SerializeField] private RawImage itemPhotoImage;
            [SerializeField] private UIButton importUtilitySoundButton;
            [SerializeField] private TextMeshProUGUI utilitySoundEffectNameText;
            [SerializeField] private UIButton importWeaponSoundButton;
            [SerializeField] private TextMeshProUGUI weaponSoundEffectNameText;
            [SerializeField] private UIButton importImageButton;
            [SerializeField] private TextMeshProInputField nameInputField;
            [SerializeField] private TextMeshProInputField pluralNameInputField;
            [SerializeField] private TextMeshProInputField descriptionInputField;
            [SerializeField] private ValueCounter encumbranceValue;
            [SerializeField] private DropDownMenu concealmentDropDown;
            [SerializeField] private ValueCounter startAmountValue;
            [SerializeField] private DropDownMenu meleeDamageTypeDropDown;
            /// <summary>
            /// Pool of counters shared between the item's final bonuses and, for protection gear,
            /// the four body-area counters that UpdateUI places straight after the last bonus
            /// counter; it must hold enough counters for both.
            /// </summary>
            [SerializeField] private List<ValueCounter> bonusValues;
            [SerializeField] private ListBox itemsListBox;
            [SerializeField] private UIButton clearUtilitySoundButton;
            [SerializeField] private UIButton clearWeaponSoundButton;
            [SerializeField] private UIButton clearImageButton;
            [SerializeField] private GameObject protectionWarning;
            [SerializeField] private GameObject editBlocker;

            /// <summary>
            /// Rebuilt on every UpdateUI because which counter shows which bonus depends on the
            /// selected item's customisable bonuses. OnBonusValueChanged uses it to route a counter
            /// change to the matching bonus.
            /// </summary>
            private Dictionary<ValueCounter, ArtifactWorldData.FinalBonuses> valueCounterToBonus = new Dictionary<ValueCounter, ArtifactWorldData.FinalBonuses>();
            /// <summary>
            /// Filled only while protection gear is shown, mapping the four area counters to HEAD,
            /// BODY, ARMS and LEGS.
            /// </summary>
            private Dictionary<ValueCounter, ArtifactWorldData.ProtectiveBonuses> valueCounterToProtectiveBonus = new Dictionary<ValueCounter, ArtifactWorldData.ProtectiveBonuses>();
            private CustomArtifactData editingArtifact = null;
            private List<CustomArtifactData> allArtifacts = new List<CustomArtifactData>();
            /// <summary>
            /// Set once in Initialise and applied whenever a clone or a bonus change leaves a melee
            /// weapon with no damage type; it stays null if no BLUDGEON component exists.
            /// </summary>
            private ComponentTemplate defaultMeleeDamageType;
            /// <summary>
            /// The VISIBLE concealment state, given to clones whose template lists no concealment
            /// states.
            /// </summary>
            private ConcealmentState defaultConcealmentState;
            private bool initialised;
            /// <summary>
            /// Set for the length of UpdateUI. Assigning counter values there fires their change
            /// events, and the bonus and encumbrance handlers return while this is set, so the
            /// redraw is not saved back as an edit.
            /// </summary>
            private bool updatingUI;
            /// <summary>
            /// Appends every wrapped entry, built-in templates included; DestroyCustomAssetIfUnused
            /// filters on IsCustom itself.
            /// </summary>
            public void GetCustomItems(List<CustomArtifactData> list)
            {
                list.AddRange(allArtifacts);
            }
            /// <summary>
            /// The "[*] " prefix marks built-in, read-only templates so they stand apart from
            /// custom items in the list.
            /// </summary>
            private string GetArtifactTextForListBox(CustomArtifactData data)
            {
                if (!data.IsCustom)
                    return $"[*] {data.ArtifactName}";
                else
                    return data.ArtifactName;
            }
            /// <summary>
            /// Runs once per editor lifetime; later Show calls return at the guard, so listeners
            /// are never attached twice. Both drop-downs receive parallel lists of display names
            /// and template objects, which is why their change handlers type-test the object they
            /// are handed.
            /// </summary>
            private void Initialise()
            {
                if (initialised)
                    return;

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.OnListBoxItemSelected.AddListener(OnItemSelected);

                nameInputField.onEndEdit.AddListener(OnNameChanged);
                pluralNameInputField.onEndEdit.AddListener(OnPluralNameChanged);
                descriptionInputField.onEndEdit.AddListener(OnDescriptionChanged);

                foreach (ValueCounter bonusValue in bonusValues)
                {
                    bonusValue.OnValueChanged.AddListener(OnBonusValueChanged);
                    bonusValue.gameObject.Deactivate();
                }

                encumbranceValue.OnValueChanged.AddListener(OnEncumbranceChanged);

                ModuleTemplates templates = DataManager.Instance.DataTemplates;
                // Maps each melee damage flag to its component template. The anonymous object
                // carries no extra data, so the result is one ComponentTemplate per flag, in the
                // order ArtifactTemplate.MeleeDamageTypes lists them.
                List<ComponentTemplate> meleeDamageTypes = ArtifactTemplate.MeleeDamageTypes
                    .Select(dType => new { dType, comp = templates.ArtifactTemplates.GetComponentPropertyByFlag(dType) })
                    .Select(a => a.comp)
                    .ToList();
                defaultMeleeDamageType = meleeDamageTypes.FirstOrDefault(x => x.Flag == ComponentTemplate.Flags.BLUDGEON);
                meleeDamageTypeDropDown.UpdateDropDown(meleeDamageTypes.Select(x => x.Name).ToList(), meleeDamageTypes.CastTo<object>().ToList());
                meleeDamageTypeDropDown.OnDropDownOptionChanged.AddListener(OnMeleeDamageTypeChanged);
                meleeDamageTypeDropDown.gameObject.Deactivate();

                // The concealment drop-down is filled with every state the artifact templates
                // define; the VISIBLE one becomes the default for clones.
                List<ConcealmentState> concealmentStates = templates.ArtifactTemplates.GetConcealmentStates();
                defaultConcealmentState = concealmentStates.FirstOrDefault(x => x.Flag == ConcealmentState.Flags.VISIBLE);
                concealmentDropDown.UpdateDropDown(concealmentStates.Select(x => x.Name).ToList(), concealmentStates.CastTo<object>().ToList());
                concealmentDropDown.OnDropDownOptionChanged.AddListener(OnConcealmentChanged);

                startAmountValue.OnValueChanged.AddListener(OnStartAmountChanged);

                itemEditingContainer.Deactivate();

                // Called while initialised is still false, so the image and sound editor's own
                // guard lets it through; once the flag is set below, both initialisers are
                // skipped.
                InitialiseImageAndSoundEditor();
                initialised = true;
            }

            private void InitialiseImageAndSoundEditor()
            {
                if (initialised)
                    return;

                importImageButton.OnMouseButtonDown.AddListener(OnImportItemImageMouseDown);
                importUtilitySoundButton.OnMouseButtonDown.AddListener(OnImportItemUtilitySoundMouseDown);
                importWeaponSoundButton.OnMouseButtonDown.AddListener(OnImportItemWeaponSoundMouseDown);

                clearImageButton.OnMouseButtonDown.AddListener(OnClearItemImageMouseDown);
                clearUtilitySoundButton.OnMouseButtonDown.AddListener(OnClearUtilitySoundMouseDown);
                clearWeaponSoundButton.OnMouseButtonDown.AddListener(OnClearWeaponSoundMouseDown);

                imageSoundEditingContainer.gameObject.Deactivate();
            }
            /// <summary>
            /// Built-in templates are added first and custom ones are appended after them by
            /// RefreshAndUpdateCustomContent, so "[*]" entries lead the list.
            /// </summary>
            private void AddArtifactTemplates()
            {
                allArtifacts.AddRange(CustomArtifactCreator.ModifiableTemplates.Where(x => !x.IsCustom)
                    .Select(x => new CustomArtifactData(x, new CustomArtifactCreator(x, false), false))
                    .ToList());
            }
            /// <summary>
            /// Discards all current wrappers and builds fresh ones, so any CustomArtifactData held
            /// from before the call is stale and the selection is reset to none. New wrappers start
            /// with no PhotoTexture; it is loaded when the item is first drawn in the image and
            /// sound panel.
            /// </summary>
            public void RefreshAndUpdateCustomContent()
            {
                List<ArtifactTemplate> artifacts = DataManager.Instance.DataTemplates.ArtifactTemplates.GetCustomArtifacts();

                allArtifacts.Clear();

                AddArtifactTemplates();

                foreach (ArtifactTemplate artifact in artifacts)
                {
                    CustomArtifactData data = new CustomArtifactData(artifact, new CustomArtifactCreator(artifact, false), true);

                    allArtifacts.Add(data);
                }

                editingArtifact = null;

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.SelectedOption = editingArtifact;
            }
            /// <summary>
            /// The creator-side photo reference is cleared by ClearCustomPhotoBackingData, Save
            /// writes that through the creator, and UpdateUI then draws the photo slot as blank.
            /// </summary>
            private void OnClearItemImageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                editingArtifact.ClearCustomPhotoBackingData();
                editingArtifact.Save();

                UpdateUI();
            }
            /// <summary>
            /// Same pattern for the utility sound: the creator drops its custom sound, Save
            /// persists it, and the redraw shows the "&lt;no sound assigned&gt;" label.
            /// </summary>
            private void OnClearUtilitySoundMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                editingArtifact.ArtifactCreator.ClearCustomUtilitySound();
                editingArtifact.Save();

                UpdateUI();
            }
            private void OnClearWeaponSoundMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                editingArtifact.ArtifactCreator.ClearCustomWeaponSound();
                editingArtifact.Save();

                UpdateUI();
            }
            /// <summary>
            /// Opens the shared file browser in image mode; the chosen path reaches
            /// LoadAndSetItemImage only when the user accepts.
            /// </summary>
            private void OnImportItemImageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                ShowFileBrowser(LoadAndSetItemImage, FileBrowser.FileModes.Images);
            }
            /// <summary>
            /// The lambda fixes isWeaponSound to false, so one loader serves both sound slots; the
            /// weapon handler below passes true.
            /// </summary>
            private void OnImportItemUtilitySoundMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                ShowFileBrowser((x) => LoadAndSetItemSound(x, false), FileBrowser.FileModes.Sounds);
            }
            private void OnImportItemWeaponSoundMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                ShowFileBrowser((x) => LoadAndSetItemSound(x, true), FileBrowser.FileModes.Sounds);
            }
            /// <summary>
            /// Resolves a sound by its stored file name through a cache shared by every caller. A
            /// cached null marks an earlier failure, so a missing file costs one disk lookup: the
            /// first call adds null and returns false, later calls return false straight from the
            /// cache. On success RegisterCustomSound is told not to remove nulls because the lookup
            /// just showed the key is absent, so its Add cannot collide.
            /// </summary>
            public static bool TryLoadCustomSound(string hash)
            {
                AudioClip existing;
                if (Singleton<CustomContentDirector>.Instance.registeredCustomSounds.TryGetValue(hash, out existing))
                    return existing != null;

                string path;
                if (!GetFullPathForCustomAssetFile(hash, out path))
                {
                    Singleton<CustomContentDirector>.Instance.registeredCustomSounds.Add(hash, null);
                    return false;
                }

                AudioClip newClip = SoundLoader.LoadSound(path);

                if (newClip == null)
                {
                    Singleton<CustomContentDirector>.Instance.registeredCustomSounds.Add(hash, null);
                    return false;
                }

                RegisterCustomSound(hash, newClip, false);

                return true;
            }
            /// <summary>
            /// Takes the encoded portrait string kept in PhotoFilename, not a bare file name.
            /// Decoding yields the hash; a portrait already registered under it is reused,
            /// otherwise the file is read from either custom folder and registered as an item
            /// portrait so the next call finds it in the registry. Returns null when the string
            /// does not decode, the file is missing or the load fails.
            /// </summary>
            public static Texture2D TryLoadCustomImage(string hash)
            {
                PortraitDirector.SerialisedPortraitData serial = new PortraitDirector.SerialisedPortraitData(hash);

                if (!serial.IsValid || string.IsNullOrEmpty(serial.Hash))
                    return null;

                Texture2D tex;
                Vector4 so;
                if (PortraitDirector.GetPortrait(serial.Hash, out tex, out so))
                {
                    return tex;
                }

                string path;
                if (!GetFullPathForCustomAssetFile(serial.Hash, out path))
                {
                    return null;
                }

                tex = TextureLoader.LoadTexture(path);

                if (tex == null)
                {
                    return null;
                }

                serial = PortraitDirector.RegisterCustomPortrait(PortraitDirector.PortraitAttributes.Item, hash, tex, so, true);

                return tex;
            }
            /// <summary>
            /// Keys sounds by file name alone, so the same name imported from either custom folder
            /// maps to one cache entry. A cached clip is reused; a missing entry or a cached null
            /// triggers a load, and RegisterCustomSound with removeIfNull true drops the null
            /// placeholder first so its Add does not throw. A failed load returns before the item
            /// is touched.
            /// </summary>
            private void LoadAndSetItemSound(string path, bool isWeaponSound)
            {
                string fileName = Path.GetFileName(path);

                AudioClip clip;
                bool found = Singleton<CustomContentDirector>.Instance.registeredCustomSounds.TryGetValue(fileName, out clip);

                if (!found || (found && clip == null))
                {
                    clip = SoundLoader.LoadSound(path);

                    if (clip == null)
                        return;

                    RegisterCustomSound(fileName, clip, true);
                }

                // Clearing before adding leaves exactly one custom sound in the slot, which is the
                // entry UpdateSoundImageEditingUI displays.
                if (isWeaponSound)
                {
                    editingArtifact.ArtifactCreator.ClearCustomWeaponSound();
                    editingArtifact.ArtifactCreator.AddCustomWeaponSound(fileName);
                }
                else
                {
                    editingArtifact.ArtifactCreator.ClearCustomUtilitySound();
                    editingArtifact.ArtifactCreator.AddCustomUtilitySound(fileName);
                }

                editingArtifact.Save();

                // Plays the new sound once, with no delay and at full volume, so the import is
                // heard straight away.
                PlayCustomSound(fileName, 0, 1, false, 0, 1);

                UpdateUI();
            }
            /// <summary>
            /// Reuses a portrait already registered under the file name together with its stored
            /// scale and offset; otherwise loads the file, computes base edit parameters and
            /// registers it as an item portrait. The previous photo is released before the new
            /// texture is assigned, and PhotoFilename stores the encoded portrait data rather than
            /// the raw path.
            /// </summary>
            private void LoadAndSetItemImage(string path)
            {
                string fileName = Path.GetFileName(path);

                Texture2D tex;
                Vector4 scaleOffset;
                PortraitDirector.SerialisedPortraitData serialData = default(PortraitDirector.SerialisedPortraitData);
                if (!PortraitDirector.GetPortrait(fileName, out tex, out scaleOffset))
                {
                    tex = TextureLoader.LoadTexture(path);
                    scaleOffset = PortraitDirector.GetBaseEditParametersForPortrait(tex, Vector2.zero);
                    serialData = PortraitDirector.RegisterCustomPortrait(PortraitDirector.PortraitAttributes.Item, fileName, tex, scaleOffset, true);
                }
                else
                {
                    serialData = new PortraitDirector.SerialisedPortraitData(fileName, true, scaleOffset);
                }

                editingArtifact.ClearCustomPhotoBackingData();

                editingArtifact.PhotoTexture = tex;

                editingArtifact.ArtifactCreator.ArtifactInProgress.PhotoFilename = serialData.EncodedValue;

                editingArtifact.Save();

                UpdateUI();
            }
            /// <summary>
            /// Swaps back from the image and sound panel; UpdateUI then relabels the left button
            /// because it checks which panel is active.
            /// </summary>
            private void OnReturnToNormalEditingMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                imageSoundEditingContainer.gameObject.Deactivate();
                itemEditingContainer.gameObject.Activate();

                UpdateUI();
            }
            private void OnBodyPartChanged(string text, object obj)
            {
                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                if (obj is BodyPartCategory)
                    editingArtifact.Save();
            }
            /// <summary>
            /// UpdateUI runs even when the object is not a ComponentTemplate, so the drop-down is
            /// set back to whatever damage type the creator actually holds.
            /// </summary>
            private void OnMeleeDamageTypeChanged(string text, object obj)
            {
                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                if (obj is ComponentTemplate damageType)
                {
                    // wipe it
                    editingArtifact.ArtifactCreator.ClearMeleeDamage();
                    editingArtifact.ArtifactCreator.CustomiseMeleeDamageType(damageType, true);

                    editingArtifact.Save();
                }

                UpdateUI();
            }
            /// <summary>
            /// Only a ConcealmentState is applied; the drop-down hands back the template object it
            /// was filled with in Initialise.
            /// </summary>
            private void OnConcealmentChanged(string text, object obj)
            {
                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                if (obj is ConcealmentState concealment)
                {
                    editingArtifact.ArtifactCreator.CustomiseConcealment(concealment);
                    editingArtifact.Save();
                }
            }
            /// <summary>
            /// Writes the counter value as the forced start-location count; UpdateUI reads it back
            /// from ForceStartLocationDistribution.
            /// </summary>
            private void OnStartAmountChanged(ValueCounter counter, int newValue)
            {
                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                editingArtifact.ArtifactCreator.SetStartLocationCount(newValue);
                editingArtifact.Save();
            }
            /// <summary>
            /// Routes a counter change either to a final bonus or, for protection gear, to a
            /// body-area protection value; a counter in neither map is ignored. ValueWithMultiplier
            /// turns the counter's steps into the stored unit, the reverse of the floor(value * 100
            /// / Multiplier) display in UpdateUI.
            /// </summary>
            private void OnBonusValueChanged(ValueCounter counter, int newValue)
            {
                if (editingArtifact == null)
                    return;
                if (counter == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;
                if (updatingUI)
                    return;

                float newFloatVal = counter.ValueWithMultiplier;
                ArtifactWorldData.FinalBonuses bonus;
                ArtifactWorldData.ProtectiveBonuses protBonus;
                bool forceUIUpdate = false;

                if (valueCounterToBonus.TryGetValue(counter, out bonus))
                {
                    // Final bonuses are stored as whole numbers, so a fractional
                    // ValueWithMultiplier is truncated toward zero, for example 12.6 becomes 12.
                    editingArtifact.ArtifactCreator.CustomiseBonus(bonus, (int)newFloatVal);

                    // IsMeleeWeapon is read after the bonus is written: a melee weapon with no
                    // damage type is given the default one, and a non-melee item still carrying
                    // melee damage has it removed. Either change alters whether the damage
                    // drop-down is shown, hence the forced redraw.
                    if (editingArtifact.IsMeleeWeapon && editingArtifact.ArtifactCreator.GetMeleeDamage() == null)
                    {
                        editingArtifact.ArtifactCreator.CustomiseMeleeDamageType(defaultMeleeDamageType, true);
                        forceUIUpdate = true;
                    }
                    else if (!editingArtifact.IsMeleeWeapon && editingArtifact.ArtifactCreator.GetMeleeDamage() != null)
                    {
                        editingArtifact.ArtifactCreator.ClearMeleeDamage();
                        forceUIUpdate = true;
                    }

                    editingArtifact.Save();

                    if (forceUIUpdate)
                    {
                        UpdateUI();
                    }
                }
                else if (valueCounterToProtectiveBonus.TryGetValue(counter, out protBonus))
                {
                    // custom code for protection items
                    if (newFloatVal <= 0f)
                    {
                        // Zero or less removes the area; a positive value is a percentage stored
                        // as a fraction, so a counter worth 25 becomes 0.25.
                        editingArtifact.ArtifactCreator.RemoveProtectionBonus(protBonus);
                    }
                    else
                    {
                        editingArtifact.ArtifactCreator.SetProtectionBonus(protBonus, newFloatVal / 100f);
                    }

                    // Records that the item was left protecting nothing and was given minimal body
                    // protection, so the body counter and a warning can follow the save.
                    bool wasJustBody = false;
                    // A non-empty BodyPartAssociation means at least one area is still protected;
                    // the loop then keeps three areas at most by dropping the weakest each pass.
                    // Example: head 0.30, body 0.20, arms 0.10 and legs 0.05 loses legs and stops.
                    if (editingArtifact.BackingArtifactTemplate.BodyPartAssociation.Count > 0)
                    {
                        Dictionary<ArtifactWorldData.ProtectiveBonuses, float> bonuses = editingArtifact.ArtifactCreator.GetProtectionBonuses();
                        while (bonuses.Count >= 4)
                        {
                            // we need to whittle down the categories to 3
                            ArtifactWorldData.ProtectiveBonuses lowest = bonuses.OrderBy(x => x.Value).FirstOrDefault(true).Key;
                            bonuses.Remove(lowest);
                            editingArtifact.ArtifactCreator.RemoveProtectionBonus(lowest);
                        }
                    }
                    else
                    {
                        // With no protected area left the item gets 0.05 body protection, the
                        // minimal protection the warning below describes.
                        editingArtifact.ArtifactCreator.SetProtectionBonus(ArtifactWorldData.ProtectiveBonuses.BODY, 0.05f);
                        wasJustBody = true;
                    }

                    editingArtifact.Save();

                    if (wasJustBody)
                    {
                        // Finds the counter mapped to BODY and sets it to 1 with change events
                        // off, so the display follows the forced value without calling this
                        // handler again.
                        ValueCounter body = valueCounterToProtectiveBonus.FirstOrDefault(x => x.Value == ArtifactWorldData.ProtectiveBonuses.BODY).Key;

                        if (body != null)
                        {
                            body.DisableChangeEvents = true;
                            body.Value = 1;
                            body.DisableChangeEvents = false;
                        }

                        CustomContentDirector.ShowMessage("Invalid protection gear", "Protection gear must protect at least one area. The item has been modified to provide minimal body protection.");
                    }
                }
            }
            /// <summary>
            /// Encumbrance uses the counter's raw value rather than ValueWithMultiplier. UpdateUI
            /// fills it with floor(base * 100), so a base of 0.35 shows as 35 and a save without
            /// changes writes 35 back.
            /// </summary>
            private void OnEncumbranceChanged(ValueCounter counter, int newValue)
            {
                if (editingArtifact == null)
                    return;
                if (counter == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;
                if (updatingUI)
                    return;

                int i = counter.Value;

                editingArtifact.ArtifactCreator.CustomiseBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE, i);
                editingArtifact.Save();
            }
            /// <summary>
            /// Turns an enum name into a label: underscores become spaces, the first character is
            /// upper case and every other letter lower case. COMBAT becomes "Combat", and a name
            /// such as AB_CD would become "Ab cd". TrimEnd removes the space a trailing underscore
            /// would leave.
            /// </summary>
            private string EnumToFriendlyString(ArtifactWorldData.FinalBonuses bonusName)
            {
                using (SharedStringBuilder builder = SharedStringBuilder.GetSharedStringBuilder())
                {
                    string str = bonusName.ToString();
                    for (int i = 0; i < str.Length; i++)
                    {
                        char ch = str[i];
                        if (ch == '_')
                        {
                            ch = ' ';
                        }
                        else
                        {
                            ch = i == 0 ? char.ToUpper(ch) : char.ToLower(ch);
                        }

                        builder.Append(ch);
                    }

                    return builder.TrimEnd().ToString();
                }
            }
            /// <summary>
            /// Copies the selected item into every widget and rebuilds the global menu buttons;
            /// with nothing selected only Close is offered. Which bonuses appear comes from the
            /// creator's customisable set, while their values are read from the template's
            /// BaseFinalBonuses, so built-in items are displayed by the same code.
            /// </summary>
            private void UpdateUI()
            {
                if (updatingUI)
                    return;

                updatingUI = true;

                ResetGlobalMenuButtons();

                if (editingArtifact == null)
                {
                    itemEditingContainer.gameObject.Deactivate();
                    AddGlobalMenuRightButton("Close", OnFinishMouseDown);
                    updatingUI = false;
                    return;
                }

                AddGlobalMenuRightButton("Save & Close", OnFinishMouseDown);

                nameInputField.text = editingArtifact.BackingArtifactTemplate.Name;
                pluralNameInputField.text = editingArtifact.BackingArtifactTemplate.PluralName;
                descriptionInputField.text = editingArtifact.BackingArtifactTemplate.Desc;

                Dictionary<ArtifactWorldData.FinalBonuses, float> customisable = editingArtifact.ArtifactCreator.GetCustomisableBonuses();
                Dictionary<ArtifactWorldData.FinalBonuses, float> baseBonus = editingArtifact.BackingArtifactTemplate.BaseFinalBonuses;

                // Every bonus counter is hidden first; only those given a bonus or a protection
                // area below are shown again.
                foreach (ValueCounter counter in bonusValues)
                {
                    counter.gameObject.Deactivate();
                }

                if (editingArtifact.IsMeleeWeapon)
                {
                    meleeDamageTypeDropDown.gameObject.Activate();
                    ComponentTemplate damageType = editingArtifact.ArtifactCreator.GetMeleeDamage();
                    meleeDamageTypeDropDown.SelectedOption = damageType;
                }
                else
                {
                    meleeDamageTypeDropDown.gameObject.Deactivate();
                }

                // The concealment state with the highest weight is shown as the item's current
                // one.
                KeyValuePair<ConcealmentState, int> conceals = editingArtifact.BackingArtifactTemplate.GetAllConcealmentStates().OrderByDescending(x => x.Value).FirstOrDefault(true);
                concealmentDropDown.SelectedOption = conceals.Key;

                startAmountValue.Value = editingArtifact.BackingArtifactTemplate.ForceStartLocationDistribution;

                valueCounterToBonus.Clear();

                // Counters are handed out in the enumeration order of the customisable bonuses.
                var customisableEnumerator = customisable.GetEnumerator();
                int encumbranceIndex = 0;

                // ENCUMBRANCE has its own counter, so the i-- makes the next bonus reuse the
                // current pool slot. Example: bonuses COMBAT, ENCUMBRANCE, X take slots 0 and 1.
                // When the bonuses run out before the counters do, encumbranceIndex ends on the
                // first unused slot (2 here), where the protection counters start.
                for (int i = 0; i < bonusValues.Count; i++)
                {
                    ValueCounter counter = bonusValues[i];
                    encumbranceIndex = i;

                    if (!customisableEnumerator.MoveNext())
                        break;

                    var bonus = customisableEnumerator.Current;
                    float originalValue = 0;
                    baseBonus.TryGetValue(bonus.Key, out originalValue);

                    if (bonus.Key == ArtifactWorldData.FinalBonuses.ENCUMBRANCE)
                    {
                        float encVal = originalValue * 100f;
                        encumbranceValue.Value = Mathf.FloorToInt(encVal);
                        i--;
                    }
                    else
                    {
                        valueCounterToBonus.Add(counter, bonus.Key);
                        counter.gameObject.Activate();
                        counter.Title = EnumToFriendlyString(bonus.Key);
                        // The displayed value is floor(base * 100 / Multiplier); a base of 0.2
                        // with a multiplier of 5 shows 4.
                        counter.Value = Mathf.FloorToInt((originalValue * 100) / counter.Multiplier);
                    }
                }

                valueCounterToProtectiveBonus.Clear();

                protectionWarning.Deactivate();
                // Protection gear takes the four pool counters after the bonuses, so bonusValues
                // needs at least four spare counters beyond the customisable bonuses or the
                // indexing throws.
                if (editingArtifact.IsProtectionGear)
                {
                    ValueCounter head = bonusValues[encumbranceIndex];
                    head.gameObject.Activate();
                    head.Title = "Head protection";

                    ValueCounter body = bonusValues[encumbranceIndex + 1];
                    body.gameObject.Activate();
                    body.Title = "Body protection";

                    ValueCounter arms = bonusValues[encumbranceIndex + 2];
                    arms.gameObject.Activate();
                    arms.Title = "Arms protection";

                    ValueCounter legs = bonusValues[encumbranceIndex + 3];
                    legs.gameObject.Activate();
                    legs.Title = "Legs protection";

                    valueCounterToProtectiveBonus.Add(head, ArtifactWorldData.ProtectiveBonuses.HEAD);
                    valueCounterToProtectiveBonus.Add(body, ArtifactWorldData.ProtectiveBonuses.BODY);
                    valueCounterToProtectiveBonus.Add(arms, ArtifactWorldData.ProtectiveBonuses.ARMS);
                    valueCounterToProtectiveBonus.Add(legs, ArtifactWorldData.ProtectiveBonuses.LEGS);

                    // An item with no body parts shows zero everywhere. Otherwise each area shows
                    // floor(fraction * 100 / Multiplier), so 0.25 with a multiplier of 5 shows 5,
                    // and an area missing from the dictionary shows 0.
                    if (editingArtifact.BackingArtifactTemplate.BodyPartAssociation.Count == 0)
                    {
                        foreach (var valCounter in valueCounterToProtectiveBonus)
                        {
                            valCounter.Key.Value = 0;
                        }
                    }
                    else
                    {
                        Dictionary<ArtifactWorldData.ProtectiveBonuses, float> protections = editingArtifact.ArtifactCreator.GetProtectionBonuses();

                        foreach (var valCounter in valueCounterToProtectiveBonus)
                        {
                            ValueCounter counter = valCounter.Key;
                            ArtifactWorldData.ProtectiveBonuses bonus = valCounter.Value;

                            float val;
                            protections.TryGetValue(bonus, out val);

                            counter.Value = Mathf.FloorToInt((val * 100) / counter.Multiplier);
                        }
                    }

                    protectionWarning.Activate();
                }

                itemEditingContainer.gameObject.Activate();

                // The clone button flashes only for built-in items, where cloning is the one route
                // to an editable copy; delete and the panel switch are offered only for custom
                // items.
                AddGlobalMenuLeftButton("Clone Item", OnCloneMouseDown, !editingArtifact.IsCustom);

                if (editingArtifact.IsCustom)
                {
                    AddGlobalMenuLeftButton("Delete Item", OnDeleteMouseDown);
                    if (imageSoundEditingContainer.gameObject.activeSelf)
                        AddGlobalMenuLeftButton("General\nediting", OnReturnToNormalEditingMouseDown);
                    else
                        AddGlobalMenuLeftButton("Image & sound\nediting", OnCustomiseImageSoundMouseDown);
                }

                // The blocker covers the editing panel for built-in items.
                editBlocker.SetActiveChecked(!editingArtifact.IsCustom);

                UpdateSoundImageEditingUI();

                updatingUI = false;
            }
            /// <summary>
            /// Fills the image and sound panel for a custom item. Each sound label shows only the
            /// file name of the first entry in its list. A photo referenced by PhotoFilename but
            /// not yet loaded is loaded here; if that fails the reference is cleared in memory and
            /// stays cleared on the next Save.
            /// </summary>
            private void UpdateSoundImageEditingUI()
            {
                if (editingArtifact == null || !editingArtifact.IsCustom)
                {
                    imageSoundEditingContainer.gameObject.Deactivate();
                    return;
                }

                string currentUtilityFileName = editingArtifact.BackingArtifactTemplate.CustomUtilitySoundFiles.FirstOrDefault();

                if (!string.IsNullOrEmpty(currentUtilityFileName))
                    utilitySoundEffectNameText.text = Path.GetFileName(currentUtilityFileName);
                else
                    utilitySoundEffectNameText.text = "<no sound assigned>";

                string currentWeaponFileName = editingArtifact.BackingArtifactTemplate.CustomWeaponSoundFiles.FirstOrDefault();

                if (!string.IsNullOrEmpty(currentWeaponFileName))
                    weaponSoundEffectNameText.text = Path.GetFileName(currentWeaponFileName);
                else
                    weaponSoundEffectNameText.text = "<no sound assigned>";

                if (editingArtifact.PhotoTexture == null && !string.IsNullOrEmpty(editingArtifact.ArtifactCreator.ArtifactInProgress.PhotoFilename))
                {
                    Texture2D loaded = TryLoadCustomImage(editingArtifact.ArtifactCreator.ArtifactInProgress.PhotoFilename);

                    if (loaded != null)
                    {
                        editingArtifact.PhotoTexture = loaded;
                    }
                    else
                    {
                        editingArtifact.ArtifactCreator.ArtifactInProgress.PhotoFilename = null;
                    }
                }

                itemPhotoImage.texture = editingArtifact.PhotoTexture;
                // The material's sketch texture is set to repeat, and the image colour goes clear
                // when there is no photo so the empty slot shows nothing.
                itemPhotoImage.material.GetTexture("_SketchTex").wrapMode = TextureWrapMode.Repeat;
                itemPhotoImage.color = itemPhotoImage.texture == null ? Color.clear : Color.white;
            }
            /// <summary>
            /// Any selection returns to the general panel, so the image and sound panel is never
            /// left open for a different item.
            /// </summary>
            private void OnItemSelected(string text, object obj)
            {
                CustomArtifactData data = obj as CustomArtifactData;

                editingArtifact = data;

                imageSoundEditingContainer.gameObject.Deactivate();

                UpdateUI();
            }
            /// <summary>
            /// Returns the proposed name if no other entry has it, ignoring case; otherwise strips
            /// any "#..." word and appends " #n" for the smallest free n. Example: with "Knife" and
            /// "Knife #1" taken, "Knife" gives "Knife #2", and a taken "Knife #5" restarts at
            /// "Knife #1". The exclude entry is skipped so an item never clashes with itself; empty
            /// input throws.
            /// </summary>
            private string GetValidItemName(string proposedName, CustomArtifactData exclude)
            {
                if (string.IsNullOrEmpty(proposedName))
                    throw new ArgumentNullException("Name can't be null.");

                string newName = proposedName;
                int i = 1;
                while (true)
                {
                    string checkName = newName.ToLower();
                    bool invalid = allArtifacts.Any(x => x != exclude && x.BackingArtifactTemplate.Name.ToLower() == checkName);

                    if (!invalid)
                    {
                        proposedName = newName;
                        break;
                    }

                    newName = StripCloneNumber(proposedName) + " #" + i.ToString();
                    i++;
                }

                return proposedName;
            }
            /// <summary>
            /// Same search against plural names. OnCloneMouseDown proposes the new name plus "s",
            /// so "Knife #1" proposes "Knife #1s"; if that is taken, StripCloneNumber removes the
            /// whole "#1s" word and the next try is "Knife #1".
            /// </summary>
            private string GetValidItemPluralName(string proposedName, CustomArtifactData exclude)
            {
                if (string.IsNullOrEmpty(proposedName))
                    throw new ArgumentNullException("Name can't be null.");

                string newName = proposedName;
                int i = 1;
                while (true)
                {
                    string checkName = newName.ToLower();
                    bool invalid = allArtifacts.Any(x => x != exclude && x.BackingArtifactTemplate.PluralName.ToLower() == checkName);

                    if (!invalid)
                    {
                        proposedName = newName;
                        break;
                    }

                    newName = StripCloneNumber(proposedName) + " #" + i.ToString();
                    i++;
                }

                return proposedName;
            }
            /// <summary>
            /// Commits a new item name after three checks in order: no reserved character, at least
            /// three characters once trimmed, and no other item with the same name ignoring case.
            /// Any failure puts the stored name back in the field and shows a message. On success
            /// the list box is rebuilt so the new label appears, and the item is selected again.
            /// </summary>
            private void OnNameChanged(string text)
            {
                nameInputField.DeactivateInputField();

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                text = text.Trim();

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    nameInputField.text = editingArtifact.BackingArtifactTemplate.Name;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    nameInputField.text = editingArtifact.BackingArtifactTemplate.Name;
                    ShowMessage("Invalid name - too short", "An item's name must be unique and at least 3 characters long.");
                    return;
                }

                bool nameExists = allArtifacts.Any(x => x != editingArtifact && x.BackingArtifactTemplate.Name.ToLower() == text.ToLower());

                if (nameExists)
                {
                    nameInputField.text = editingArtifact.BackingArtifactTemplate.Name;
                    ShowMessage("Invalid name - duplicate", "An item already exists with this name. All names must be unique.");
                    return;
                }

                editingArtifact.ArtifactCreator.CustomiseName(nameInputField.text, editingArtifact.BackingArtifactTemplate.PluralName);
                editingArtifact.Save();

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.SelectedOption = editingArtifact;
            }
            /// <summary>
            /// Applies the same three checks to the plural name, compared only against other plural
            /// names, and keeps the singular name unchanged.
            /// </summary>
            private void OnPluralNameChanged(string text)
            {
                pluralNameInputField.DeactivateInputField();

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    pluralNameInputField.text = editingArtifact.BackingArtifactTemplate.PluralName;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    pluralNameInputField.text = editingArtifact.BackingArtifactTemplate.PluralName;
                    ShowMessage("Invalid name - too short", "An item's plural name must be at least 3 characters long.");
                    return;
                }

                bool nameExists = allArtifacts.Any(x => x != editingArtifact && x.BackingArtifactTemplate.PluralName.ToLower() == text.ToLower());

                if (nameExists)
                {
                    pluralNameInputField.text = editingArtifact.BackingArtifactTemplate.PluralName;
                    ShowMessage("Invalid name - duplicate", "An item already exists with this plural name. All names must be unique.");
                    return;
                }

                editingArtifact.ArtifactCreator.CustomiseName(editingArtifact.BackingArtifactTemplate.Name, pluralNameInputField.text);
                editingArtifact.Save();

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.SelectedOption = editingArtifact;
            }
            /// <summary>
            /// Descriptions get the reserved-character and length checks but no uniqueness check,
            /// and the list box is left alone since it shows names only.
            /// </summary>
            private void OnDescriptionChanged(string text)
            {
                descriptionInputField.DeactivateInputField();

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    descriptionInputField.text = editingArtifact.BackingArtifactTemplate.Desc;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    descriptionInputField.text = editingArtifact.BackingArtifactTemplate.Desc;
                    ShowMessage("Invalid name - too short", "An item's description must be at least 3 characters long.");
                    return;
                }

                editingArtifact.ArtifactCreator.CustomiseDescription(descriptionInputField.text);
                editingArtifact.Save();
            }
            /// <summary>
            /// Copies the selected item, built-in or custom, into a new custom item. The cap counts
            /// custom items only, and the copy is built by a creator given the source template.
            /// </summary>
            private void OnCloneMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingArtifact == null)
                    return;

                if (allArtifacts.CountOf(x => x.IsCustom, true) >= MaximumContentItems)
                {
                    ShowMessage("Maximum items reached!", $"You can have a maximum of {MaximumContentItems} custom items. If you wish to create more, delete some first.");
                    return;
                }

                CustomArtifactCreator creator = new CustomArtifactCreator(editingArtifact.BackingArtifactTemplate, true);

                // The source's customisable encumbrance is read before editingArtifact is replaced
                // and scaled by 100, then written to the clone at the end: 0.35 becomes 35.
                float originalVal = editingArtifact.ArtifactCreator.GetCustomisableBonuses().FirstOrDefault(x => x.Key == ArtifactWorldData.FinalBonuses.ENCUMBRANCE).Value;
                originalVal *= 100;

                editingArtifact = new CustomArtifactData(creator.ArtifactInProgress, creator, true);

                // The new wrapper is not in allArtifacts yet, so excluding it changes nothing; the
                // names are resolved against every existing item.
                string newName = GetValidItemName(editingArtifact.BackingArtifactTemplate.Name, editingArtifact);
                string newPluralName = GetValidItemPluralName(newName + "s", editingArtifact);
                editingArtifact.ArtifactCreator.CustomiseName(newName, newPluralName);

                allArtifacts.Add(editingArtifact);

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.SelectedOption = editingArtifact;

                // Fills what the copy may lack: a melee damage type, a concealment state, and
                // minimal body protection for protection gear without body parts, the same rules
                // OnBonusValueChanged applies to later edits.
                if (editingArtifact.IsMeleeWeapon && editingArtifact.ArtifactCreator.GetMeleeDamage() == null)
                {
                    editingArtifact.ArtifactCreator.CustomiseMeleeDamageType(defaultMeleeDamageType, true);
                }

                if (editingArtifact.BackingArtifactTemplate.GetAllConcealmentStates().Count == 0)
                {
                    editingArtifact.ArtifactCreator.CustomiseConcealment(defaultConcealmentState);
                }

                if (editingArtifact.IsProtectionGear && editingArtifact.BackingArtifactTemplate.BodyPartAssociation.Count == 0)
                {
                    editingArtifact.ArtifactCreator.SetProtectionBonus(ArtifactWorldData.ProtectiveBonuses.BODY, 0.05f);
                }

                editingArtifact.ArtifactCreator.CustomiseBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE, (int)originalVal);
                editingArtifact.Save();

                UpdateUI();
            }
            /// <summary>
            /// Removes the entry from allArtifacts before Delete so DestroyCustomAssetIfUnused no
            /// longer counts it as a photo user. The next selection is whatever now sits at the old
            /// index, clamped to the last entry: deleting index 4 of 5 selects the new index 3.
            /// </summary>
            private void OnDeleteMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                int index = allArtifacts.IndexOf(editingArtifact);

                allArtifacts.Remove(editingArtifact);
                editingArtifact.Delete();
                editingArtifact = allArtifacts[Mathf.Clamp(index, 0, Mathf.Max(0, allArtifacts.Count - 1))];

                itemsListBox.UpdateListBox(allArtifacts, GetArtifactTextForListBox);
                itemsListBox.SelectedOption = editingArtifact;

                UpdateUI();
            }
            /// <summary>
            /// Switches a custom item to the image and sound panel; UpdateUI then offers the button
            /// that leads back to general editing.
            /// </summary>
            private void OnCustomiseImageSoundMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingArtifact == null)
                    return;
                if (!editingArtifact.IsCustom)
                    return;

                itemEditingContainer.gameObject.Deactivate();
                imageSoundEditingContainer.gameObject.Activate();

                UpdateUI();
            }
            /// <summary>
            /// Edits are saved as they happen, so finishing only hides the panel; the selection
            /// menu then reloads the templates.
            /// </summary>
            private void OnFinishMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                Hide();

                Singleton<CustomContentDirector>.Instance.ShowEditorSelectionMenu();
            }
            /// <summary>
            /// The container is activated before Initialise, and the first list entry is selected
            /// when nothing is, so the panel opens on an item whenever any exist.
            /// </summary>
            public void Show()
            {
                editorContainer.gameObject.Activate();

                Initialise();

                ShowGlobalMenu();

                if (editingArtifact == null && allArtifacts != null && allArtifacts.Count > 0)
                {
                    editingArtifact = allArtifacts[0];
                }

                UpdateUI();
            }
            /// <summary>
            /// Resets to the general panel so the next Show starts there.
            /// </summary>
            public void Hide()
            {
                HideGlobalMenu();

                if (imageSoundEditingContainer.gameObject.activeSelf)
                {
                    imageSoundEditingContainer.gameObject.Deactivate();
                    itemEditingContainer.gameObject.Activate();
                }

                editorContainer.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Edits occupations: names, description and one bias counter per order, with the same
        /// select, validate and save-at-once pattern as the item editor.
        /// </summary>
        [Serializable]
        public class OccupationEditor
        {
            /// <summary>
            /// An occupation counts as custom exactly when it has a creator; built-in templates are
            /// wrapped with null, so every edit path returns for them.
            /// </summary>
            private class CustomOccupationData
            {
                public CustomOccupationCreator OccupationCreator { get; private set; }
                public Occupation BackingOccupation { get; private set; }
                public bool IsCustom { get { return OccupationCreator != null; } }
                public CustomOccupationData(Occupation job, CustomOccupationCreator creator)
                {
                    OccupationCreator = creator;
                    BackingOccupation = job;
                }
                /// <summary>
                /// Afterwards IsCustom reports false because the creator is gone, so a second
                /// Delete does nothing.
                /// </summary>
                public void Delete()
                {
                    if (!IsCustom)
                        return;

                    OccupationCreator.DeleteCustomOccupation();
                    OccupationCreator = null;
                    BackingOccupation = null;
                }
                public void Save()
                {
                    if (OccupationCreator != null)
                        OccupationCreator.SaveOccupation();
                }
            }

            [SerializeField] private CanvasGroup editorContainer;
            [SerializeField] private GameObject occupationEditingContainer;
            [SerializeField] private TextMeshProInputField nameInputField;
            [SerializeField] private TextMeshProInputField pluralNameInputField;
            [SerializeField] private TextMeshProInputField descriptionInputField;
            [SerializeField] private ValueCounter vigourValue;
            [SerializeField] private ValueCounter acuityValue;
            [SerializeField] private ValueCounter witsValue;
            [SerializeField] private ValueCounter gritValue;
            /// <summary>
            /// Counter pool for order biases; Initialise shows one per order and leaves the rest
            /// hidden.
            /// </summary>
            [SerializeField] private List<ValueCounter> skillValues;
            [SerializeField] private ListBox occupationsListBox;
            [SerializeField] private GameObject editBlocker;

            /// <summary>
            /// Filled once in Initialise; unlike the item editor's maps, it does not change
            /// afterwards.
            /// </summary>
            private Dictionary<ValueCounter, OrderTemplate> valueCounterToSkill = new Dictionary<ValueCounter, OrderTemplate>();
            /// <summary>
            /// Counter positions to biases: 0 and 1 both map to NEGATIVE, 2 to NONE and 3 to
            /// POSITIVE; a flag missing from the bias list leaves its entry null.
            /// </summary>
            private Dictionary<int, Bias> valueToBias = new Dictionary<int, Bias>();
            private CustomOccupationData editingOccupation = null;
            private List<CustomOccupationData> allOccupations = new List<CustomOccupationData>();
            private bool initialised;
            private bool updatingUI;
            private string GetOccupationTextForListBox(CustomOccupationData data)
            {
                if (!data.IsCustom)
                    return $"[*] {data.BackingOccupation.Name}";
                else
                    return data.BackingOccupation.Name;
            }
            /// <summary>
            /// Runs once: wires the text fields and stat counters, builds one skill row per order
            /// and fills the counter-to-bias table, then hides the editing panel until a selection
            /// is drawn.
            /// </summary>
            private void Initialise()
            {
                if (initialised)
                    return;

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.OnListBoxItemSelected.AddListener(OnOccupationSelected);

                nameInputField.onEndEdit.AddListener(OnNameChanged);
                pluralNameInputField.onEndEdit.AddListener(OnPluralNameChanged);
                descriptionInputField.onEndEdit.AddListener(OnDescriptionChanged);

                vigourValue.OnValueChanged.AddListener(OnStatChanged);
                acuityValue.OnValueChanged.AddListener(OnStatChanged);
                witsValue.OnValueChanged.AddListener(OnStatChanged);
                gritValue.OnValueChanged.AddListener(OnStatChanged);

                // The rows come from the order-bias keys of the first listed occupation, minus
                // AMBUSH and sorted by name, so allOccupations must already be filled when this
                // first runs; OpenOccupationEditor refreshes it before Show.
                List<OrderTemplate> orderedOrders = allOccupations.FirstOrDefault().BackingOccupation.GetOrderBiases().Keys
                    .Where(x => x.Flag != OrderTemplate.Flags.AMBUSH)
                    .OrderBy(x => x.Name)
                    .ToList();

                foreach (ValueCounter counter in skillValues)
                {
                    counter.gameObject.Deactivate();
                }

                // Only the smaller of the two counts is wired, so orders beyond the counter pool
                // get no row.
                int c = Mathf.Min(orderedOrders.Count, skillValues.Count);
                for (int i = 0; i < c; i++)
                {
                    ValueCounter counter = skillValues[i];
                    OrderTemplate order = orderedOrders[i];

                    counter.gameObject.Activate();
                    counter.Title = order.Name;
                    counter.OnValueChanged.AddListener(OnSkillChanged);
                    valueCounterToSkill.Add(counter, order);
                }

                valueToBias.Add(0, CustomOccupationCreator.Biases.FirstOrDefault(x => x.Flag == Bias.Flags.NEGATIVE));
                valueToBias.Add(1, CustomOccupationCreator.Biases.FirstOrDefault(x => x.Flag == Bias.Flags.NEGATIVE));
                valueToBias.Add(2, CustomOccupationCreator.Biases.FirstOrDefault(x => x.Flag == Bias.Flags.NONE));
                valueToBias.Add(3, CustomOccupationCreator.Biases.FirstOrDefault(x => x.Flag == Bias.Flags.POSITIVE));

                occupationEditingContainer.Deactivate();

                initialised = true;
            }
            /// <summary>
            /// Wraps templates whose IsModifiable is false as read-only entries with no creator;
            /// they lead the list.
            /// </summary>
            private void AddOccupationTemplates()
            {
                allOccupations.AddRange(CustomOccupationCreator.ModifiableTemplates.Where(x => !x.IsModifiable)
                    .Select(x => new CustomOccupationData(x, null))
                    .ToList());
            }
            /// <summary>
            /// Rebuilds every wrapper from the loaded templates, giving each custom occupation a
            /// creator bound to it, and clears the selection.
            /// </summary>
            public void RefreshAndUpdateCustomContent()
            {
                HashSet<Occupation> occupations = DataManager.Instance.DataTemplates.AgentTemplateManager.GetCustomOccupations();

                allOccupations.Clear();

                AddOccupationTemplates();

                foreach (Occupation occupation in occupations)
                {
                    CustomOccupationData data = new CustomOccupationData(occupation, new CustomOccupationCreator(occupation, false));

                    allOccupations.Add(data);
                }

                editingOccupation = null;

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.SelectedOption = null;
            }
            /// <summary>
            /// Copies the selected occupation into the widgets and rebuilds the global menu
            /// buttons; with nothing selected only Close is offered.
            /// </summary>
            private void UpdateUI()
            {
                if (updatingUI)
                    return;

                updatingUI = true;

                ResetGlobalMenuButtons();

                if (editingOccupation == null)
                {
                    occupationEditingContainer.gameObject.Deactivate();
                    AddGlobalMenuRightButton("Close", OnFinishMouseDown);
                    updatingUI = false;
                    return;
                }

                AddGlobalMenuRightButton("Save & Close", OnFinishMouseDown);

                nameInputField.text = editingOccupation.BackingOccupation.Name;
                pluralNameInputField.text = editingOccupation.BackingOccupation.PluralName;
                descriptionInputField.text = editingOccupation.BackingOccupation.Desc;

                // Each skill counter is set from the occupation's bias for its order through
                // BiasToCounterValue.
                foreach (var counterOrderPair in valueCounterToSkill)
                {
                    Bias bias = editingOccupation.BackingOccupation.GetOrderBias(counterOrderPair.Value);
                    int counterVal = BiasToCounterValue(bias);
                    counterOrderPair.Key.Value = counterVal;
                }

                occupationEditingContainer.gameObject.Activate();

                // Clone flashes for built-in occupations and Delete appears only for custom ones;
                // the blocker covers the panel for built-ins.
                AddGlobalMenuLeftButton("Clone Job", OnCloneMouseDown, !editingOccupation.IsCustom);

                if (editingOccupation.IsCustom)
                {
                    AddGlobalMenuLeftButton("Delete Job", OnDeleteMouseDown);
                }

                editBlocker.SetActiveChecked(!editingOccupation.IsCustom);

                updatingUI = false;
            }
            /// <summary>
            /// Same suffix search as the item editor, over occupation names: a taken "Medic" gives
            /// "Medic #1", then "Medic #2".
            /// </summary>
            private string GetValidOccupationName(string proposedName, CustomOccupationData exclude)
            {
                if (string.IsNullOrEmpty(proposedName))
                    throw new ArgumentNullException("Name can't be null.");

                string newName = proposedName;
                int i = 1;
                while (true)
                {
                    string checkName = newName.ToLower();
                    bool invalid = allOccupations.Any(x => x != exclude && x.BackingOccupation.Name.ToLower() == checkName);

                    if (!invalid)
                    {
                        proposedName = newName;
                        break;
                    }

                    newName = StripCloneNumber(proposedName) + " #" + i.ToString();
                    i++;
                }

                return proposedName;
            }
            /// <summary>
            /// Same search over plural names; cloning proposes the new name plus "s".
            /// </summary>
            private string GetValidOccupationPluralName(string proposedName, CustomOccupationData exclude)
            {
                if (string.IsNullOrEmpty(proposedName))
                    throw new ArgumentNullException("Name can't be null.");

                string newName = proposedName;
                int i = 1;
                while (true)
                {
                    string checkName = newName.ToLower();
                    bool invalid = allOccupations.Any(x => x != exclude && x.BackingOccupation.PluralName.ToLower() == checkName);

                    if (!invalid)
                    {
                        proposedName = newName;
                        break;
                    }

                    newName = StripCloneNumber(proposedName) + " #" + i.ToString();
                    i++;
                }

                return proposedName;
            }
            /// <summary>
            /// Clones without adding defaults; the cap counts custom occupations only. The copy is
            /// named, added, selected in the list and saved before the redraw.
            /// </summary>
            private void OnCloneMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingOccupation == null)
                    return;

                if (allOccupations.CountOf(x => x.IsCustom, true) >= MaximumContentItems)
                {
                    ShowMessage("Maximum occupations reached!", $"You can have a maximum of {MaximumContentItems} custom occupations. If you wish to create more, delete some first.");
                    return;
                }

                CustomOccupationCreator creator = new CustomOccupationCreator(editingOccupation.BackingOccupation, true);

                editingOccupation = new CustomOccupationData(creator.OccupationInProgress, creator);

                string newName = GetValidOccupationName(editingOccupation.BackingOccupation.Name, editingOccupation);
                string newPluralName = GetValidOccupationPluralName(newName + "s", editingOccupation);
                editingOccupation.OccupationCreator.CustomiseName(newName, newPluralName);

                allOccupations.Add(editingOccupation);

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.SelectedOption = editingOccupation;

                editingOccupation.Save();

                UpdateUI();
            }
            /// <summary>
            /// Same removal order and neighbour selection as the item editor: the entry leaves the
            /// list first, then its stored occupation is deleted.
            /// </summary>
            private void OnDeleteMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingOccupation == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;

                int index = allOccupations.IndexOf(editingOccupation);

                allOccupations.Remove(editingOccupation);
                editingOccupation.Delete();
                editingOccupation = allOccupations[Mathf.Clamp(index, 0, Mathf.Max(0, allOccupations.Count - 1))];

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.SelectedOption = editingOccupation;

                UpdateUI();
            }
            private void OnOccupationSelected(string text, object obj)
            {
                CustomOccupationData data = obj as CustomOccupationData;

                editingOccupation = data;

                UpdateUI();
            }
            private void OnNameChanged(string text)
            {
                nameInputField.DeactivateInputField();

                // Also returns while a redraw is in progress, so field text written by UpdateUI is
                // never taken as an edit.
                if (updatingUI)
                    return;
                if (editingOccupation == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    nameInputField.text = editingOccupation.BackingOccupation.Name;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    nameInputField.text = editingOccupation.BackingOccupation.Name;
                    ShowMessage("Invalid name - too short", "An occupation's name must be unique and at least 3 characters long.");
                    return;
                }

                bool nameExists = allOccupations.Any(x => x != editingOccupation && x.BackingOccupation.Name.ToLower() == text.ToLower());

                if (nameExists)
                {
                    nameInputField.text = editingOccupation.BackingOccupation.Name;
                    ShowMessage("Invalid name - duplicate", "An occupation already exists with this name. All names must be unique.");
                    return;
                }

                editingOccupation.OccupationCreator.CustomiseName(nameInputField.text, editingOccupation.BackingOccupation.PluralName);
                editingOccupation.Save();

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.SelectedOption = editingOccupation;
            }
            private void OnPluralNameChanged(string text)
            {
                pluralNameInputField.DeactivateInputField();

                if (updatingUI)
                    return;
                if (editingOccupation == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    pluralNameInputField.text = editingOccupation.BackingOccupation.PluralName;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    pluralNameInputField.text = editingOccupation.BackingOccupation.PluralName;
                    ShowMessage("Invalid name - too short", "An occupation's plural name must be at least 3 characters long.");
                    return;
                }

                bool nameExists = allOccupations.Any(x => x != editingOccupation && x.BackingOccupation.PluralName.ToLower() == text.ToLower());

                if (nameExists)
                {
                    pluralNameInputField.text = editingOccupation.BackingOccupation.PluralName;
                    ShowMessage("Invalid name - duplicate", "An occupation already exists with this plural name. All names must be unique.");
                    return;
                }

                editingOccupation.OccupationCreator.CustomiseName(editingOccupation.BackingOccupation.Name, pluralNameInputField.text);
                editingOccupation.Save();

                occupationsListBox.UpdateListBox(allOccupations, GetOccupationTextForListBox);
                occupationsListBox.SelectedOption = editingOccupation;
            }
            /// <summary>
            /// Descriptions get the reserved-character and length checks but no uniqueness check.
            /// </summary>
            private void OnDescriptionChanged(string text)
            {
                if (updatingUI)
                    return;
                if (editingOccupation == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;

                string reservedChar = ContainsInvalidCharacters(text);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    descriptionInputField.text = editingOccupation.BackingOccupation.Desc;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(text) || text.Length < 3)
                {
                    descriptionInputField.text = editingOccupation.BackingOccupation.Desc;
                    ShowMessage("Invalid description - too short", "A description must be at least 3 characters long.");
                    return;
                }

                editingOccupation.OccupationCreator.CustomiseDescription(descriptionInputField.text);
                editingOccupation.Save();
            }
            private void OnStatChanged(ValueCounter counter, int newValue)
            {
                if (editingOccupation == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;
                if (updatingUI)
                    return;
            }
            /// <summary>
            /// Finds a counter position mapped to the bias and clamps it to 1..3. Whichever of the
            /// two NEGATIVE keys is found first, the clamp gives 1; NONE gives 2 and POSITIVE 3. A
            /// bias with no entry also shows as 1.
            /// </summary>
            private int BiasToCounterValue(Bias bias)
            {
                var kvp = valueToBias.FirstOrDefault(x => x.Value == bias);
                if (kvp.Value == null)
                    return 1;

                return Mathf.Clamp(kvp.Key, 1, 3);
            }
            /// <summary>
            /// Reverse lookup: 0 or 1 gives NEGATIVE, 2 gives NONE, 3 gives POSITIVE, and any other
            /// value gives null.
            /// </summary>
            private Bias CounterValueToBias(int value)
            {
                Bias counterVal;

                valueToBias.TryGetValue(value, out counterVal);

                return counterVal;
            }
            /// <summary>
            /// Writes the bias for the counter's order and saves; a counter with no mapped order is
            /// ignored.
            /// </summary>
            private void OnSkillChanged(ValueCounter counter, int newValue)
            {
                if (editingOccupation == null)
                    return;
                if (counter == null)
                    return;
                if (!editingOccupation.IsCustom)
                    return;
                if (updatingUI)
                    return;

                OrderTemplate order;
                if (!valueCounterToSkill.TryGetValue(counter, out order))
                    return;

                editingOccupation.OccupationCreator.CustomiseOrderBias(order, CounterValueToBias(newValue));
                editingOccupation.Save();
            }
            private void OnFinishMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                Hide();

                Singleton<CustomContentDirector>.Instance.ShowEditorSelectionMenu();
            }
            /// <summary>
            /// Initialise needs the occupation list filled, which the caller does before Show; the
            /// first entry is selected when nothing is.
            /// </summary>
            public void Show()
            {
                editorContainer.gameObject.Activate();

                Initialise();

                ShowGlobalMenu();

                if (editingOccupation == null && allOccupations != null && allOccupations.Count > 0)
                {
                    editingOccupation = allOccupations[0];
                }

                UpdateUI();
            }
            /// <summary>
            /// Only hides; edits were already saved as they were made.
            /// </summary>
            public void Hide()
            {
                HideGlobalMenu();

                editorContainer.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Edits custom survivors: a paged film strip of portraits, a name field and demographic
        /// drop-downs, plus photo import, built-in portrait choice and cropping.
        /// </summary>
        [Serializable]
        public class SurvivorEditor
        {
            /// <summary>
            /// Holds a survivor's creator together with its photo, the photo's scale and offset,
            /// and whether the photo is a custom import; Save folds all three into the agent's
            /// portrait field.
            /// </summary>
            public class CustomAgentData
            {
                public Texture2D PhotoTexture;
                public Vector4 ScaleOffset;
                public bool IsCustomPhoto;
                public CustomAgentCreator AgentCreator;
                private CustomAgentData() { }
                /// <summary>
                /// Loads the agent's current portrait and asks the portrait registry whether that
                /// texture is a custom one.
                /// </summary>
                public CustomAgentData(AgentWorldData agent)
                {
                    AgentCreator = new CustomAgentCreator(agent);
                    PortraitDirector.GetPortraitForAgent(agent, false, out PhotoTexture, out ScaleOffset);
                    IsCustomPhoto = PortraitDirector.IsCustomPortrait(PhotoTexture);
                }
                /// <summary>
                /// Used for new survivors: no photo yet and the default scale and offset.
                /// </summary>
                public CustomAgentData(CustomAgentCreator creator)
                {
                    AgentCreator = creator;
                    ScaleOffset = PortraitDirector.DefaultPortraitScaleOffset;
                }
                /// <summary>
                /// Only a custom photo is released; built-in portraits stay registered. The scale
                /// and offset go back to defaults so a later photo does not inherit the old crop.
                /// </summary>
                public void ClearCustomPhotoBackingData()
                {
                    if (PhotoTexture == null)
                        return;
                    if (!IsCustomPhoto)
                        return;

                    DestroyCustomAssetIfUnused(PhotoTexture, this, null);
                    PhotoTexture = null;
                    ScaleOffset = PortraitDirector.DefaultPortraitScaleOffset;
                    IsCustomPhoto = false;
                }
                /// <summary>
                /// Deletes the stored survivor, drops the creator so Save becomes a no-op, then
                /// releases the photo.
                /// </summary>
                public void Delete()
                {
                    if (AgentCreator != null)
                        AgentCreator.DeleteCustomAgent();

                    AgentCreator = null;

                    ClearCustomPhotoBackingData();
                }
                /// <summary>
                /// Encodes the photo's hash, custom flag and scale and offset into PortraitFileName
                /// before saving, so the photo choice is stored with the survivor record.
                /// </summary>
                public void Save()
                {
                    if (AgentCreator != null)
                    {
                        PortraitDirector.SerialisedPortraitData serial = new PortraitDirector.SerialisedPortraitData(PortraitDirector.GetHashForPortrait(PhotoTexture), IsCustomPhoto, ScaleOffset);
                        AgentCreator.AgentInProgress.Identity.PortraitFileName = serial.EncodedValue;
                        AgentCreator.SaveCustomAgent(AgentCreator.AgentInProgress);
                    }
                }
            }
            [SerializeField] private CanvasGroup editorContainer;
            [SerializeField] private List<GameObject> survivorEditingElements;
            [SerializeField] private List<RawImage> filmStripPhotos;
            [SerializeField] private RawImage survivorPhoto;
            [SerializeField] private TextMeshProInputField nameInputField;
            [SerializeField] private DropDownMenu occupationDropDown;
            [SerializeField] private DropDownMenu ageDropDown;
            [SerializeField] private DropDownMenu availabilityDropDown;
            [SerializeField] private DropDownMenu wealthDropDown;
            [SerializeField] private DropDownMenu sexualityDropDown;
            [SerializeField] private DropDownMenu educationDropDown;
            [SerializeField] private DropDownMenu genderDropDown;
            [SerializeField] private DropDownMenu ancestryDropDown;
            [SerializeField] private DropDownMenu prejudiceDropDown;
            [SerializeField] private RectTransform createNewButton;
            [SerializeField] private UIButton slideLeftButton;
            [SerializeField] private UIButton slideRightButton;
            [SerializeField] private UIButton cropButton;
            [SerializeField] private UIButton cropAcceptButton;
            [SerializeField] private UIButton cropCancelButton;
            [SerializeField] private UIButton resetCropButton;
            [SerializeField] private UIButton importPhotoButton;
            [SerializeField] private UIButton builtInPhotoButton;
            [SerializeField] private TextMeshProUGUI createInfoText;
            [SerializeField] private PortraitEditor portraitEditor;
            [SerializeField] private GameObject portraitEditInputBlocker;
            [SerializeField] private InBuiltPortraitBrowser inBuiltPortraitBrowser;
            [SerializeField] private GameObject cropInfo;

            private CustomAgentData editingAgent;
            /// <summary>
            /// Six survivors per film-strip page. UpdateUI also indexes filmStripPhotos by the
            /// number of survivors on the page, which is 6 on a full page, so at least seven
            /// film-strip images are needed.
            /// </summary>
            private int customAgentsPerPage = 6;
            private List<CustomAgentData> customAgents = new List<CustomAgentData>();
            private int currentCustomAgentPage;
            private Dictionary<RawImage, CustomAgentData> rawImageToCustomAgentData = new Dictionary<RawImage, CustomAgentData>();
            /// <summary>
            /// Extra drop-down entry labelled Random; choosing it stores a null prejudice, and a
            /// survivor whose prejudice is null or not offered shows this entry.
            /// </summary>
            private Prejudice randomPrejudice = new Prejudice(null, null, "Random", "Random");
            /// <summary>
            /// Friendly availability names to enum values, filled once in Initialise; the drop-down
            /// works with the names and handlers map back through this table.
            /// </summary>
            private Dictionary<string, AgentWorldData.PoolAvailabilities> availabilityNameToOption = new Dictionary<string, AgentWorldData.PoolAvailabilities>(StringComparer.Ordinal);
            /// <summary>
            /// Reused buffer for portrait queries; cleared after each use.
            /// </summary>
            private List<PortraitDirector.PortraitResult> portraitResults = new List<PortraitDirector.PortraitResult>();
            private bool initialised;
            /// <summary>
            /// Set for the length of UpdateUI; the drop-down and name handlers return while it is
            /// set so values assigned by the redraw are not saved.
            /// </summary>
            private bool isUIUpdating;
            /// <summary>
            /// Index of the last page rather than a page count: up to six survivors give 0, seven
            /// to twelve give 1, thirteen gives 2.
            /// </summary>
            private int customAgentPages
            {
                get
                {
                    return Mathf.FloorToInt((float)Mathf.Max(0, customAgents.Count - 1) / customAgentsPerPage);
                }
            }
            public void GetCustomAgents(List<CustomAgentData> agents)
            {
                agents.AddRange(customAgents);
            }
            /// <summary>
            /// Fills a drop-down with labels and the option objects themselves. Without a selector
            /// the label is the DataTemplate name, so option types that are not templates must pass
            /// one.
            /// </summary>
            private void PopulateDropDown<T>(DropDownMenu dropDown, List<T> options, Func<T, string> nameSelector = null)
            {
                if (nameSelector == null)
                    nameSelector = (x) => (x as DataTemplate).Name;

                var names = options.Select(nameSelector).ToList();
                var objs = options.CastTo<object>().ToList();

                dropDown.UpdateDropDown(names, objs);
            }
            /// <summary>
            /// Wires a drop-down to a creator setter. Events during a redraw or with no survivor
            /// selected are ignored. For most types an object that is not a T is dropped, but
            /// Prejudice passes through even when null. A change is saved and followed by a redraw,
            /// which also rebuilds the prejudice options.
            /// </summary>
            private void LinkDropDown<T>(DropDownMenu dropdown, Action<CustomAgentCreator, T> onChangedAction) where T : class
            {
                dropdown.OnDropDownOptionChanged.AddListener((text, obj) =>
                {
                    if (editingAgent == null)
                        return;
                    if (isUIUpdating)
                        return;

                    T prejudice = obj as T;
                    if (typeof(T) != typeof(Prejudice) && prejudice == null)
                        return;

                    onChangedAction(editingAgent.AgentCreator, prejudice);
                    editingAgent.Save();

                    UpdateUI();
                });
            }
            /// <summary>
            /// The availability drop-down holds name strings as its objects, so the handler maps
            /// the chosen name back through availabilityNameToOption before calling the setter.
            /// </summary>
            private void LinkAvailbilityDropDown(DropDownMenu dropdown, Action<CustomAgentCreator, AgentWorldData.PoolAvailabilities> onChangedAction)
            {
                dropdown.OnDropDownOptionChanged.AddListener((text, obj) =>
                {
                    if (editingAgent == null)
                        return;
                    if (isUIUpdating)
                        return;

                    string prejudice = obj as string;
                    if (string.IsNullOrEmpty(prejudice))
                        return;

                    AgentWorldData.PoolAvailabilities avail;
                    if (!availabilityNameToOption.TryGetValue(prejudice, out avail))
                        return;

                    onChangedAction(editingAgent.AgentCreator, avail);
                    editingAgent.Save();

                    UpdateUI();
                });
            }
            /// <summary>
            /// Public and also called at the start of UpdateUI; the guard makes repeat calls free.
            /// A throwaway creator supplies the option lists, and the gender list leaves out the
            /// NONE demographic.
            /// </summary>
            public void Initialise()
            {
                if (initialised)
                    return;

                CustomAgentCreator agentCreator = new CustomAgentCreator();

                nameInputField.text = "";
                nameInputField.onEndEdit.AddListener(OnNameChanged);

                PopulateDropDown(occupationDropDown, agentCreator.GetOccupations());

                LinkDropDown<Occupation>(occupationDropDown, (creator, obj) =>
                {
                    creator.SetOccupation(obj);
                });

                PopulateDropDown(ageDropDown, agentCreator.GetAgeDemographics());

                LinkDropDown<AgeDemographic>(ageDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                // Each enum value is added under its friendly name; Add throws if two values share
                // one.
                foreach (AgentWorldData.PoolAvailabilities avail in (AgentWorldData.PoolAvailabilities[])Enum.GetValues(typeof(AgentWorldData.PoolAvailabilities)))
                {
                    availabilityNameToOption.Add(avail.GetFriendlyName(), avail);
                }

                PopulateDropDown(availabilityDropDown, availabilityNameToOption.Keys.ToList(), (x) => x);
                LinkAvailbilityDropDown(availabilityDropDown, (creator, x) =>
                {
                    creator.SetPoolAvailability(x);
                });

                PopulateDropDown(wealthDropDown, agentCreator.GetWealthDemographics());

                LinkDropDown<WealthDemographic>(wealthDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                PopulateDropDown(sexualityDropDown, agentCreator.GetSexualityDemographics());

                LinkDropDown<SexualityDemographic>(sexualityDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                PopulateDropDown(educationDropDown, agentCreator.GetEducationDemographics());

                LinkDropDown<EducationDemographic>(educationDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                PopulateDropDown(genderDropDown, agentCreator.GetGenderDemographics().Where(x => x.Flag != GenderDemographic.Flags.NONE).ToList());

                LinkDropDown<GenderDemographic>(genderDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                PopulateDropDown(ancestryDropDown, agentCreator.GetAncestryDemographics());

                LinkDropDown<AppearanceDemographic>(ancestryDropDown, (creator, obj) =>
                {
                    creator.SetDemographic(obj);
                });

                // Random is inserted above the alphabetical list so it is the first option.
                List<Prejudice> prejudices = agentCreator.GetPrejudices().OrderBy(x => x.Name).ToList();
                prejudices.Insert(0, randomPrejudice);
                PopulateDropDown(prejudiceDropDown, prejudices, (x) => x.Name);

                LinkDropDown<Prejudice>(prejudiceDropDown, (creator, obj) =>
                {
                    if (obj == randomPrejudice)
                        obj = null;

                    creator.SetPrejudice(obj);
                });

                foreach (RawImage filmStripPhoto in filmStripPhotos)
                {
                    filmStripPhoto.GetComponent<UIButton>().OnMouseButtonDown.AddListener(OnFilmStripPhotoClick);
                    filmStripPhoto.GetComponent<UIButton>().enabled = false;
                    // Each film-strip image gets its own material copy, so setting _ScaleOffset
                    // for one survivor does not change the others; the buttons stay disabled until
                    // UpdateUI assigns a survivor to the slot.
                    filmStripPhoto.material = Instantiate(filmStripPhoto.material);
                }

                slideLeftButton.GetComponent<UIButton>().OnMouseButtonDown.AddListener(OnLeftArrowClick);
                slideRightButton.GetComponent<UIButton>().OnMouseButtonDown.AddListener(OnRightArrowClick);

                builtInPhotoButton.OnMouseButtonDown.AddListener(OnBuiltInPortraitMouseDown);
                importPhotoButton.OnMouseButtonDown.AddListener(OnImportPhotoMouseDown);

                cropButton.OnMouseButtonDown.AddListener(OnCropButtonDown);

                cropAcceptButton.OnMouseButtonDown.AddListener(OnCropAcceptButtonDown);
                cropAcceptButton.gameObject.Deactivate();

                cropCancelButton.OnMouseButtonDown.AddListener(OnCropCancelButtonDown);
                cropCancelButton.gameObject.Deactivate();

                resetCropButton.OnMouseButtonDown.AddListener(OnCropResetButtonDown);
                resetCropButton.gameObject.Deactivate();

                // Press and release on the large photo start and stop dragging while cropping.
                survivorPhoto.GetComponent<UnityUIMouseInputHandler>().OnMouseButtonDown.AddListener(OnSurvivorPhotoMouseDown);
                survivorPhoto.GetComponent<UnityUIMouseInputHandler>().OnMouseButtonUp.AddListener(OnSurvivorPhotoMouseUp);

                portraitEditor.OnEndEditing.AddListener(OnEndPortraitEditing);

                initialised = true;
            }
            /// <summary>
            /// Rebuilds the survivor wrappers from the loaded templates, each reading its portrait,
            /// and clears the selection.
            /// </summary>
            public void RefreshAndUpdateCustomContent()
            {
                List<AgentWorldData> agents = DataManager.Instance.DataTemplates.AgentTemplateManager.GetCustomAgents();

                customAgents.Clear();

                foreach (AgentWorldData agent in agents)
                {
                    CustomAgentData data = new CustomAgentData(agent);

                    customAgents.Add(data);
                }

                editingAgent = null;
            }
            private void OnBuiltInPortraitMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                inBuiltPortraitBrowser.Show(OnInBuiltPortraitSelected);
            }
            /// <summary>
            /// On acceptance the old custom photo is released first, then the chosen built-in
            /// portrait and its framing are saved as non-custom. The redraw runs whether or not the
            /// browser was cancelled.
            /// </summary>
            private void OnInBuiltPortraitSelected(bool cancelled, PortraitDirector.PortraitResult? data)
            {
                if (!cancelled)
                {
                    editingAgent.ClearCustomPhotoBackingData();

                    editingAgent.PhotoTexture = data.Value.Texture;
                    editingAgent.ScaleOffset = data.Value.ScaleOffset;
                    editingAgent.IsCustomPhoto = false;
                    editingAgent.Save();
                }

                UpdateUI();
            }
            /// <summary>
            /// If the custom folders hold no images, a message shows the folder path to copy files
            /// into instead of opening an empty browser.
            /// </summary>
            private void OnImportPhotoMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                string noFilesPath = GetCustomFolderIfEmpty(FileBrowser.FileModes.Images);

                if (!string.IsNullOrEmpty(noFilesPath))
                {
                    ShowMessage("Custom photo folder is empty", $"Copy JPEG and PNG images to this folder to enable importing.\n<#eee6aa>{noFilesPath}</color>");
                    return;
                }

                ShowFileBrowser(LoadAndSetPortrait, FileBrowser.FileModes.Images);
            }
            /// <summary>
            /// Cropping is offered for custom photos only. The photo source buttons and global menu
            /// are hidden while accept, cancel and reset are shown with an input blocker;
            /// OnEndPortraitEditing reverses each of these.
            /// </summary>
            private void OnCropButtonDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingAgent == null)
                    return;
                if (!editingAgent.IsCustomPhoto)
                    return;

                cropButton.gameObject.Deactivate();
                importPhotoButton.gameObject.Deactivate();
                builtInPhotoButton.gameObject.Deactivate();
                cropAcceptButton.gameObject.Activate();
                cropCancelButton.gameObject.Activate();
                resetCropButton.gameObject.Activate();
                portraitEditInputBlocker.gameObject.Activate();

                portraitEditor.StartEditing(editingAgent.PhotoTexture, editingAgent.ScaleOffset);

                HideGlobalMenu();

                cropInfo.Activate();
            }
            /// <summary>
            /// Starts a drag on a left press only while cropping and not already dragging.
            /// </summary>
            private void OnSurvivorPhotoMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (!portraitEditor.IsEditing)
                    return;
                if (portraitEditor.IsMovingPhoto)
                    return;

                portraitEditor.StartMovingPhoto();
            }
            /// <summary>
            /// Stops a drag on any button release, as long as cropping and dragging are both under
            /// way.
            /// </summary>
            private void OnSurvivorPhotoMouseUp(PointerEventData eventData)
            {
                if (!portraitEditor.IsEditing)
                    return;
                if (!portraitEditor.IsMovingPhoto)
                    return;

                portraitEditor.StopMovingPhoto();
            }
            /// <summary>
            /// Only an accepted crop replaces the scale and offset and is saved; both outcomes
            /// restore the buttons, the info panel and the global menu.
            /// </summary>
            private void OnEndPortraitEditing(bool cancelled, Vector4 editParams)
            {
                if (!cancelled)
                {
                    editingAgent.ScaleOffset = editParams;
                    editingAgent.Save();
                }

                cropButton.gameObject.Activate();
                importPhotoButton.gameObject.Activate();
                builtInPhotoButton.gameObject.Activate();
                cropAcceptButton.gameObject.Deactivate();
                cropCancelButton.gameObject.Deactivate();
                resetCropButton.gameObject.Deactivate();
                portraitEditInputBlocker.gameObject.Deactivate();

                cropInfo.Deactivate();

                ShowGlobalMenu();

                UpdateUI();
            }
            /// <summary>
            /// Ends cropping and keeps the new framing; the cancel handler below passes true
            /// instead.
            /// </summary>
            private void OnCropAcceptButtonDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                portraitEditor.StopEditing();
            }
            private void OnCropCancelButtonDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                portraitEditor.StopEditing(true);
            }
            private void OnCropResetButtonDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                portraitEditor.ResetEditing();
            }
            /// <summary>
            /// Reuses a portrait already registered under the file name along with its stored
            /// framing; otherwise loads it, computes base framing and registers it with no
            /// attributes. The previous custom photo is released before the new one is saved as
            /// custom.
            /// </summary>
            private void LoadAndSetPortrait(string path)
            {
                string fileName = Path.GetFileName(path);

                Texture2D tex;
                Vector4 scaleOffset;
                if (!PortraitDirector.GetPortrait(fileName, out tex, out scaleOffset))
                {
                    tex = TextureLoader.LoadTexture(path);
                    scaleOffset = PortraitDirector.GetBaseEditParametersForPortrait(tex, Vector2.zero);
                    PortraitDirector.RegisterCustomPortrait(PortraitDirector.PortraitAttributes.None, fileName, tex, scaleOffset, true);
                }

                editingAgent.ClearCustomPhotoBackingData();

                editingAgent.PhotoTexture = tex;
                editingAgent.ScaleOffset = scaleOffset;
                editingAgent.IsCustomPhoto = true;
                editingAgent.Save();

                UpdateUI();
            }
            /// <summary>
            /// Removes the survivor from the list before Delete so the photo usage scan ignores it,
            /// then selects the survivor now at the same index, clamped to the last one, or none
            /// when the list is empty.
            /// </summary>
            private void OnDeleteClick(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingAgent == null)
                    return;

                int index = customAgents.IndexOf(editingAgent);

                customAgents.RemoveAt(index);

                editingAgent.Delete();

                if (customAgents.Count > 0)
                {
                    index = Mathf.Clamp(index, 0, customAgents.Count - 1);

                    editingAgent = customAgents[index];
                }
                else
                {
                    editingAgent = null;
                }

                UpdateUI();
            }
            /// <summary>
            /// Page moves stay within 0 to customAgentPages; the left arrow does the same at the
            /// low end.
            /// </summary>
            private void OnRightArrowClick(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                currentCustomAgentPage = Mathf.Min(currentCustomAgentPage + 1, customAgentPages);

                UpdateUI();
            }
            private void OnLeftArrowClick(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                currentCustomAgentPage = Mathf.Max(currentCustomAgentPage - 1, 0);

                UpdateUI();
            }
            /// <summary>
            /// Resolves the clicked film-strip image to its survivor through the map UpdateUI
            /// rebuilt; empty slots are not in the map and are ignored.
            /// </summary>
            private void OnFilmStripPhotoClick(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;
                RawImage image = eventData.GetTargetComponent<RawImage>();

                if (image == null)
                    return;

                CustomAgentData data;
                if (!rawImageToCustomAgentData.TryGetValue(image, out data))
                    return;

                editingAgent = data;

                UpdateUI();
            }
            /// <summary>
            /// Validates the typed full name, then splits it on single spaces with empty pieces
            /// dropped: the first piece is the first name and the rest are joined by one space into
            /// the second name. Example: "  Ann  Marie Lee " gives "Ann" and "Marie Lee", while
            /// "Cher" gives an empty second name.
            /// </summary>
            private void OnNameChanged(string value)
            {
                nameInputField.DeactivateInputField();

                if (editingAgent == null)
                    return;
                if (isUIUpdating)
                    return;

                string reservedChar = ContainsInvalidCharacters(value);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    nameInputField.text = editingAgent.AgentCreator.AgentInProgress.Identity.FullName;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                // The length test runs on the raw text, so three spaces pass it; the empty split
                // result below catches that case.
                if (string.IsNullOrEmpty(value) || value.Length < 3)
                {
                    nameInputField.text = editingAgent.AgentCreator.AgentInProgress.Identity.FullName;
                    ShowMessage("Invalid name - too short", "A character's name must be unique and at least 3 characters long.");
                    return;
                }

                string[] newNames = value.Split(Formatting.SingleSpaceCharacterArray, StringSplitOptions.RemoveEmptyEntries);

                if (newNames.Length == 0)
                {
                    nameInputField.text = editingAgent.AgentCreator.AgentInProgress.Identity.FullName;
                    ShowMessage("Invalid name - too short", "A character's name must be unique and at least 3 characters long.");
                    return;
                }

                string oldFirstName = editingAgent.AgentCreator.AgentInProgress.Identity.FirstName;
                string oldSecondName = editingAgent.AgentCreator.AgentInProgress.Identity.SecondName;

                editingAgent.AgentCreator.SetFirstName(newNames[0].Trim());

                if (newNames.Length > 1)
                {
                    using (SharedStringBuilder builder = SharedStringBuilder.GetSharedStringBuilder())
                    {
                        for (int i = 1; i < newNames.Length; i++)
                        {
                            builder.Append(newNames[i].Trim());
                            builder.Append(" ");
                        }

                        editingAgent.AgentCreator.SetSecondName(builder.TrimEnd().ToString());
                    }
                }
                else
                {
                    editingAgent.AgentCreator.SetSecondName("");
                }

                // The duplicate test needs the full name the creator builds, so the new parts are
                // set first and the old ones restored when another custom survivor already has
                // that name, compared trimmed and ignoring case.
                string thisName = editingAgent.AgentCreator.AgentInProgress.Identity.FullName.Trim().ToLower();
                bool nameExists = customAgents.Any(x => x != editingAgent && x.AgentCreator.AgentInProgress.Identity.FullName.Trim().ToLower() == thisName);

                if (nameExists)
                {
                    ShowMessage("Invalid name - duplicate", "A custom survivor already exists with this name. All names must be unique.");
                    editingAgent.AgentCreator.SetFirstName(oldFirstName);
                    editingAgent.AgentCreator.SetSecondName(oldSecondName);
                    nameInputField.text = editingAgent.AgentCreator.AgentInProgress.Identity.FullName;
                    return;
                }

                editingAgent.Save();
            }
            /// <summary>
            /// Redraws the whole editor from the selected survivor and the current page, including
            /// the global buttons, paging arrows and film strip.
            /// </summary>
            private void UpdateUI()
            {
                if (isUIUpdating)
                    return;

                isUIUpdating = true;

                Initialise();

                foreach (GameObject element in survivorEditingElements)
                {
                    element.gameObject.SetActiveChecked(editingAgent != null);
                }

                if (editingAgent != null)
                {
                    // The prejudice list is rebuilt for each survivor because its options come
                    // from that survivor's creator.
                    List<Prejudice> prejudices = editingAgent.AgentCreator.GetPrejudices().OrderBy(x => x.Name).ToList();
                    prejudices.Insert(0, randomPrejudice);
                    PopulateDropDown(prejudiceDropDown, prejudices, (x) => x.Name);

                    survivorPhoto.texture = editingAgent.PhotoTexture;
                    survivorPhoto.material.SetVector("_ScaleOffset", editingAgent.ScaleOffset);

                    nameInputField.text = editingAgent.AgentCreator.AgentInProgress.Identity.FullName;
                    occupationDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Occupation;
                    ageDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.AgeGroup;

                    // Shows the friendly name of the stored availability, falling back to the
                    // first entry when none matches.
                    string avail = availabilityNameToOption.FirstOrDefault(x => x.Value == editingAgent.AgentCreator.AgentInProgress.PoolAvailability).Key;
                    if (!string.IsNullOrEmpty(avail))
                    {
                        availabilityDropDown.SelectedOption = avail;
                    }
                    else
                    {
                        availabilityDropDown.SelectedOption = availabilityNameToOption.FirstOrDefault().Key;
                    }

                    wealthDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Wealth;
                    sexualityDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Sexuality;
                    educationDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Education;
                    genderDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Gender;
                    ancestryDropDown.SelectedOption = editingAgent.AgentCreator.AgentInProgress.Personal.Appearance;
                    Prejudice prejudice = editingAgent.AgentCreator.AgentInProgress.Personal.Prejudice;
                    if (prejudice == null || !prejudices.Contains(prejudice))
                        prejudice = randomPrejudice;

                    prejudiceDropDown.SelectedOption = prejudice;
                }

                ResetGlobalMenuButtons();
                if (editingAgent == null)
                {
                    AddGlobalMenuRightButton("Close", OnFinishButtonMouseDown);
                }
                else
                {
                    AddGlobalMenuLeftButton("Delete", OnDeleteClick);
                    AddGlobalMenuRightButton("Save & Close", OnFinishButtonMouseDown);
                }

                slideLeftButton.gameObject.SetActiveChecked(currentCustomAgentPage > 0);
                // The right arrow appears only while a later page exists.
                slideRightButton.gameObject.SetActiveChecked(customAgentPages > 0 && currentCustomAgentPage < customAgentPages);

                createInfoText.gameObject.SetActiveChecked(customAgents.Count == 0);

                // Survivors on this page, 0 to 6. The slot just after them holds the create
                // button: with 8 survivors, page 1 shows two and the button moves to slot 2, whose
                // image is hidden at the end.
                int pageAgentCount = Mathf.Clamp(customAgents.Count - (currentCustomAgentPage * customAgentsPerPage), 0, customAgentsPerPage);

                RectTransform targetImageRect = filmStripPhotos[pageAgentCount].rectTransform;

                createNewButton.anchoredPosition = targetImageRect.anchoredPosition;

                // Slots are reset to grey, disabled and default framing, then filled with
                // survivors from baseIndex up to but not including topIndex, 6 and 8 on page 1 of
                // 8.
                int baseIndex = currentCustomAgentPage * customAgentsPerPage;
                int topIndex = Mathf.Min(customAgents.Count, baseIndex + customAgentsPerPage);

                rawImageToCustomAgentData.Clear();
                foreach (RawImage filmStripPhoto in filmStripPhotos)
                {
                    filmStripPhoto.texture = null;
                    filmStripPhoto.color = new Color(0.2823529f, 0.2823529f, 0.2823529f);
                    filmStripPhoto.material.SetVector("_ScaleOffset", PortraitDirector.DefaultPortraitScaleOffset);
                    filmStripPhoto.gameObject.Activate();
                    filmStripPhoto.GetComponent<UIButton>().enabled = false;
                }

                int fi = 0;
                for (int i = baseIndex; i < topIndex; i++)
                {
                    CustomAgentData agent = customAgents[i];
                    RawImage filmStripPhoto = filmStripPhotos[fi];
                    filmStripPhoto.GetComponent<UIButton>().enabled = true;
                    filmStripPhoto.texture = agent.PhotoTexture;
                    filmStripPhoto.material.SetVector("_ScaleOffset", agent.ScaleOffset);
                    filmStripPhoto.color = Color.white;

                    rawImageToCustomAgentData.Add(filmStripPhoto, agent);
                    fi++;
                }

                // The crop button shows only for a selected survivor with a custom photo.
                cropButton.gameObject.SetActiveChecked(editingAgent != null && editingAgent.IsCustomPhoto);

                // The slot under the create button is hidden and left grey.
                targetImageRect.gameObject.Deactivate();
                targetImageRect.GetComponent<RawImage>().color = new Color(0.2823529f, 0.2823529f, 0.2823529f);

                isUIUpdating = false;
            }
            private bool IsCharacterValid(CustomAgentCreator character)
            {
                if (character == null)
                    return false;
                if (character.AgentInProgress == null)
                    return false;

                if (string.IsNullOrEmpty(character.AgentInProgress.Identity.FullName) || character.AgentInProgress.Identity.FullName.Length < 3)
                    return false;

                return true;
            }
            /// <summary>
            /// Adds a blank survivor, selects it and saves it at once.
            /// </summary>
            public void CreateNewSurvivor()
            {
                editingAgent = new CustomAgentData(new CustomAgentCreator());
                editingAgent.AgentCreator.CreateBlankAgent();

                customAgents.Add(editingAgent);

                editingAgent.Save();

                UpdateUI();
            }
            /// <summary>
            /// Caps custom survivors at MaximumContentItems, then creates a random survivor
            /// available at all times with a random built-in portrait.
            /// </summary>
            public void CreateRandomSurvivor()
            {
                if (customAgents.Count >= MaximumContentItems)
                {
                    ShowMessage("Maximum survivors reached!", $"You can have a maximum of {MaximumContentItems} custom survivors. If you wish to create more, delete some first.");
                    return;
                }

                editingAgent = new CustomAgentData(new CustomAgentCreator());
                editingAgent.AgentCreator.CreateRandomAgent();
                editingAgent.AgentCreator.SetPoolAvailability(AgentWorldData.PoolAvailabilities.ALWAYS);

                // Male survivors draw from male portraits and any other gender from female ones.
                PortraitDirector.GetPortraits(editingAgent.AgentCreator.AgentInProgress.Personal.Gender.Flag == GenderDemographic.Flags.MALE ? PortraitDirector.PortraitAttributes.Male : PortraitDirector.PortraitAttributes.Female, false, true, portraitResults);
                var result = portraitResults.Random();
                portraitResults.Clear();

                editingAgent.PhotoTexture = result.Texture;
                editingAgent.ScaleOffset = result.ScaleOffset;
                editingAgent.IsCustomPhoto = false;

                customAgents.Add(editingAgent);

                editingAgent.Save();

                UpdateUI();
            }
            /// <summary>
            /// Starts transparent and returns the fade tween for the caller to run.
            /// </summary>
            public Tween FadeIn(float duration)
            {
                editorContainer.alpha = 0;

                editorContainer.gameObject.Activate();

                Initialise();

                ShowGlobalMenu();

                CustomAgentCreator creator = new CustomAgentCreator();

                // The occupation drop-down is refilled on each open because Initialise fills it
                // only once and occupations can change in the occupation editor.
                PopulateDropDown(occupationDropDown, creator.GetOccupations());

                UpdateUI();

                return editorContainer.DOFade(1, duration);
            }
            /// <summary>
            /// Edits are already saved, so finishing hides the editor and returns to the selection
            /// menu, which reloads the templates.
            /// </summary>
            public void OnFinishButtonMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                Hide();

                Singleton<CustomContentDirector>.Instance.ShowEditorSelectionMenu();
            }
            /// <summary>
            /// Alpha is reset to 0 so the next FadeIn starts from transparent.
            /// </summary>
            public void Hide()
            {
                HideGlobalMenu();

                editorContainer.alpha = 0;
                editorContainer.gameObject.Deactivate();
            }
        }
        /// <summary>
        /// Edits groups of up to five custom survivors and draws the predicted relationships
        /// between members as coloured lines.
        /// </summary>
        [Serializable]
        public class GroupEditor
        {
            /// <summary>
            /// Wraps a CustomGroup with five survivor slots; enumerating it yields every slot,
            /// empty ones included.
            /// </summary>
            public class CustomGroupData : IEnumerable<SurvivorEditor.CustomAgentData>
            {
                public string Name { get; set; }
                public CustomGroup CustomGroupCreator { get; private set; }
                /// <summary>
                /// Five fixed slots; the indexer, constructors and UpdateUI all work within this
                /// length.
                /// </summary>
                private SurvivorEditor.CustomAgentData[] backingAgentData = new SurvivorEditor.CustomAgentData[5];
                private CustomGroupData()
                {
                }
                /// <summary>
                /// Range-checked access to the slots. Setting a slot keeps the underlying
                /// CustomGroup in step: the old occupant's agent is removed and the new one added,
                /// and assigning null just empties the slot.
                /// </summary>
                public SurvivorEditor.CustomAgentData this[int index]
                {
                    get
                    {
                        if (index < 0 || index >= backingAgentData.Length)
                        {
                            throw new IndexOutOfRangeException("Index is out of range!");
                        }

                        return backingAgentData[index];
                    }
                    set
                    {
                        if (index < 0 || index >= backingAgentData.Length)
                        {
                            throw new IndexOutOfRangeException("Index is out of range!");
                        }

                        SurvivorEditor.CustomAgentData newVal = value;
                        SurvivorEditor.CustomAgentData oldVal = backingAgentData[index];

                        if (oldVal != null)
                            CustomGroupCreator.RemoveAgent(oldVal.AgentCreator.AgentInProgress);

                        backingAgentData[index] = newVal;

                        if (newVal != null)
                            CustomGroupCreator.AddAgent(value.AgentCreator.AgentInProgress);
                    }
                }
                /// <summary>
                /// Rebuilds slots from a saved group by looking each agent up in agentDict. Agents
                /// with no entry are skipped and later ones move up, so slots fill from 0 without
                /// gaps, and anything past five is dropped.
                /// </summary>
                public CustomGroupData(CustomGroup group, Dictionary<AgentWorldData, SurvivorEditor.CustomAgentData> agentDict)
                {
                    Name = group.Name;
                    CustomGroupCreator = group;

                    int i = 0;
                    foreach (AgentWorldData agent in group.Agents)
                    {
                        if (agent != null)
                        {
                            if (i >= backingAgentData.Length)
                                return;

                            SurvivorEditor.CustomAgentData data;
                            if (agentDict.TryGetValue(agent, out data))
                                backingAgentData[i++] = data;
                        }
                    }
                }
                /// <summary>
                /// Builds a new group under the name and adds each non-null survivor, again packing
                /// from slot 0 and stopping at five.
                /// </summary>
                public CustomGroupData(string name, IEnumerable<SurvivorEditor.CustomAgentData> agents = null)
                {
                    Name = name;
                    CustomGroupCreator = new CustomGroup(name);
                    if (agents != null)
                    {
                        int i = 0;
                        foreach (SurvivorEditor.CustomAgentData agent in agents)
                        {
                            if (agent != null)
                            {
                                if (i >= backingAgentData.Length)
                                    return;

                                backingAgentData[i++] = agent;

                                CustomGroupCreator.AddAgent(agent.AgentCreator.AgentInProgress);
                            }
                        }
                    }
                }
                public void Save()
                {
                    CustomGroupCreator.SaveGroup();
                }
                /// <summary>
                /// Creates a separate CustomGroup with the same members; nothing is stored until
                /// its Save.
                /// </summary>
                public CustomGroupData Clone(string cloneName)
                {
                    return new CustomGroupData(cloneName, backingAgentData);
                }
                /// <summary>
                /// Deletes the stored group; the wrapper cannot be indexed or enumerated afterwards
                /// because the slot array is gone.
                /// </summary>
                public void Delete()
                {
                    Name = string.Empty;
                    CustomGroupCreator.DeleteGroup();
                    CustomGroupCreator = null;
                    backingAgentData = null;
                }
                public IEnumerator<SurvivorEditor.CustomAgentData> GetEnumerator()
                {
                    return Enumerate(this);
                }
                IEnumerator IEnumerable.GetEnumerator()
                {
                    return Enumerate(this);
                }
                /// <summary>
                /// Yields all five slots in order, empty ones as null, so callers filter.
                /// </summary>
                private static IEnumerator<SurvivorEditor.CustomAgentData> Enumerate(CustomGroupData data)
                {
                    for (int i = 0; i < data.backingAgentData.Length; i++)
                        yield return data.backingAgentData[i];
                }
            }
            [SerializeField] private CanvasGroup editorContainer;
            [SerializeField] private List<GameObject> groupEditingElements;
            [SerializeField] private TextMeshProInputField groupNameInputField;
            [SerializeField] private List<RawImage> survivorPhotos;
            [SerializeField] private List<TextMeshProUGUI> survivorNames;
            [SerializeField] private List<UIButton> survivorAddButtons;
            [SerializeField] private Sprite questionMarkSprite;
            [SerializeField] private ComplexListBox groupsListBox;
            [SerializeField] private CustomSurvivorSelector survivorSelector;
            [SerializeField] private Material relationshipLineMaterial;
            [SerializeField] private Texture2D relationshipLineSolid;
            [SerializeField] private Texture2D relationshipLineArrow;
            [SerializeField] private Texture2D relationshipLineDoubleArrow;

            private CustomGroupData editingGroup;
            private List<CustomGroupData> allGroups = new List<CustomGroupData>();
            /// <summary>
            /// Lines are pooled rather than destroyed: HideRelationshipLines moves every active
            /// line back to this stack, and UpdateRelationshipLines pops from it before creating
            /// new ones.
            /// </summary>
            private Stack<VectorLine> availableRelationshipLines = new Stack<VectorLine>();
            private HashSet<VectorLine> activeRelationshipLines = new HashSet<VectorLine>();
            private bool initialised;
            public void GetCustomGroups(List<CustomGroupData> groups)
            {
                groups.AddRange(allGroups);
            }
            /// <summary>
            /// Each portrait gets its own material copy for per-slot framing. The add buttons and
            /// name labels are indexed alongside survivorPhotos, so those lists must be at least as
            /// long, and UpdateUI's use of the five-slot indexer limits it to five.
            /// </summary>
            private void Initialise()
            {
                if (initialised)
                    return;

                for (int i = 0; i < survivorPhotos.Count; i++)
                {
                    RawImage image = survivorPhotos[i];
                    image.material = Instantiate(image.material);

                    survivorAddButtons[i].OnMouseButtonDown.AddListener(OnSurvivorAddMouseDown);

                    survivorNames[i].text = "";
                }

                groupsListBox.OnComplexListBoxItemSelected.AddListener(OnGroupSelected);
                groupNameInputField.onEndEdit.AddListener(OnGroupNameChanged);

                initialised = true;
            }
            /// <summary>
            /// Rebuilds the group wrappers, matching saved agents to the survivor editor's
            /// wrappers, and clears the selection.
            /// </summary>
            public void RefreshAndUpdateCustomContent()
            {
                List<CustomGroup> groups = DataManager.Instance.DataTemplates.AgentTemplateManager.GetGroups();

                allGroups.Clear();

                List<SurvivorEditor.CustomAgentData> agents = new List<SurvivorEditor.CustomAgentData>();
                CustomContentDirector.GetCustomAgents(agents);
                // The lookup comes from the survivor editor's current wrappers, so that editor
                // must be refreshed first, as both callers do; ToDictionary throws if two wrappers
                // share an agent.
                var dict = agents.ToQuery().ToDictionary(x => x.AgentCreator.AgentInProgress, x => x);

                foreach (CustomGroup group in groups)
                {
                    CustomGroupData data = new CustomGroupData(group, dict);

                    allGroups.Add(data);
                }

                editingGroup = null;

                groupsListBox.UpdateListBox(allGroups);
                groupsListBox.SelectedOption = null;
            }
            private void OnGroupSelected(ComplexListBoxElement element, object reference)
            {
                editingGroup = reference as CustomGroupData;

                UpdateUI();
            }
            /// <summary>
            /// Checks run in order: reserved character, at least three characters, then no other
            /// group with the same name ignoring case. A rejected name is replaced by the group's
            /// current name, or by a generated "Custom group" name when it has none.
            /// </summary>
            private void OnGroupNameChanged(string name)
            {
                groupNameInputField.DeactivateInputField();

                if (editingGroup == null)
                    return;

                string reservedChar = ContainsInvalidCharacters(name);
                if (!string.IsNullOrEmpty(reservedChar))
                {
                    string oldName = !string.IsNullOrEmpty(editingGroup.Name) ? editingGroup.Name : GetValidGroupName("Custom group", editingGroup);
                    groupNameInputField.text = oldName;
                    ShowMessage("Invalid name - reserved character", $"A reserved character ({reservedChar}) was found. Make sure names and descriptions exclude this character.");
                    return;
                }

                if (string.IsNullOrEmpty(name) || name.Length < 3)
                {
                    string oldName = !string.IsNullOrEmpty(editingGroup.Name) ? editingGroup.Name : GetValidGroupName("Custom group", editingGroup);
                    groupNameInputField.text = oldName;
                    ShowMessage("Invalid name - too short", "A custom group name must be at least 3 characters long.");
                    return;
                }

                string checkName = name.ToLower();
                bool nameExists = allGroups.Any(x => x != editingGroup && x.Name.ToLower() == checkName);

                if (nameExists)
                {
                    string oldName = !string.IsNullOrEmpty(editingGroup.Name) ? editingGroup.Name : GetValidGroupName("Custom group", editingGroup);
                    groupNameInputField.text = oldName;
                    ShowMessage("Invalid name - duplicate", "A custom group already exists with this name. All names must be unique.");
                    return;
                }

                editingGroup.Name = name;

                if (editingGroup.CustomGroupCreator != null)
                    editingGroup.CustomGroupCreator.SetName(name);

                editingGroup.Save();

                UpdateUI();
            }
            /// <summary>
            /// The group cap counts every group.
            /// </summary>
            private void OnAddMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (allGroups.Count >= MaximumContentItems)
                {
                    ShowMessage("Maximum groups reached!", $"You can have a maximum of {MaximumContentItems} groups. If you wish to create more, delete some first.");
                    return;
                }

                AddGroup();
            }
            private void OnDeleteMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                DeleteGroup();
            }
            private void OnCloneMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (allGroups.Count >= MaximumContentItems)
                {
                    ShowMessage("Maximum groups reached!", $"You can have a maximum of {MaximumContentItems} groups. If you wish to create more, delete some first.");
                    return;
                }

                CloneGroup();
            }
            /// <summary>
            /// Each slot's button toggles: on a filled slot it empties the slot and saves; on an
            /// empty one it opens the survivor picker, excluding survivors already in the group,
            /// and the callback captures the slot index.
            /// </summary>
            private void OnSurvivorAddMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                if (editingGroup == null)
                    return;

                UIButton addButton = eventData.GetTargetComponent<UIButton>();

                if (addButton == null)
                    return;

                int index = survivorAddButtons.IndexOf(addButton);

                if (index < 0)
                    return;

                if (editingGroup[index] != null)
                {
                    editingGroup[index] = null;

                    editingGroup.Save();

                    UpdateUI();
                    return;
                }

                using (PooledList<SurvivorEditor.CustomAgentData> filteredList = editingGroup.Where(x => x != null).ToPooledList())
                {
                    // The exclusion set is copied out of the pooled list because that list is
                    // returned to its pool when the using block ends while the picker stays open.
                    HashSet<SurvivorEditor.CustomAgentData> excludeFromSelection = new HashSet<SurvivorEditor.CustomAgentData>(filteredList);

                    survivorSelector.Show((cancelled, customAgent) => SetSurvivor(cancelled, customAgent, index), excludeFromSelection);
                }
            }
            private void SetSurvivor(bool cancelled, SurvivorEditor.CustomAgentData customAgent, int index)
            {
                if (cancelled)
                    return;

                editingGroup[index] = customAgent;

                editingGroup.Save();

                UpdateUI();
            }
            /// <summary>
            /// Same suffix search as the other editors, over group names: a taken "Custom group"
            /// gives "Custom group #1".
            /// </summary>
            private string GetValidGroupName(string proposedName, CustomGroupData exclude)
            {
                if (string.IsNullOrEmpty(proposedName))
                    throw new ArgumentNullException("Name can't be null.");

                string newName = proposedName;
                int i = 1;
                while (true)
                {
                    string checkName = newName.ToLower();
                    bool invalid = allGroups.Any(x => x != exclude && x.Name.ToLower() == checkName);

                    if (!invalid)
                    {
                        proposedName = newName;
                        break;
                    }

                    newName = StripCloneNumber(proposedName) + " #" + i.ToString();
                    i++;
                }

                return proposedName;
            }
            private void AddGroup()
            {
                // The new group is not in the list yet, so no group is excluded from the name
                // check.
                editingGroup = new CustomGroupData(GetValidGroupName("Custom group", null));

                allGroups.Add(editingGroup);

                groupsListBox.UpdateListBox(allGroups);
                groupsListBox.SelectedOption = editingGroup;

                // Saved at once, like every other change in these editors, so closing keeps the
                // new empty group.
                editingGroup.Save();

                UpdateUI();
            }
            /// <summary>
            /// Names the copy from the current group's name; the original is still listed, so
            /// "Raiders" gives "Raiders #1".
            /// </summary>
            private void CloneGroup()
            {
                if (editingGroup == null)
                    return;

                string name = GetValidGroupName(editingGroup.Name, null);

                editingGroup = editingGroup.Clone(name);
                allGroups.Add(editingGroup);

                groupsListBox.UpdateListBox(allGroups);
                groupsListBox.SelectedOption = editingGroup;

                editingGroup.Save();

                UpdateUI();
            }
            /// <summary>
            /// Selects the group now at the deleted index, clamped to the last, or none when no
            /// groups remain.
            /// </summary>
            private void DeleteGroup()
            {
                if (editingGroup == null)
                    return;

                int index = allGroups.IndexOf(editingGroup);

                allGroups.Remove(editingGroup);
                editingGroup.Delete();

                if (allGroups.Count > 0)
                    editingGroup = allGroups[Mathf.Clamp(index, 0, Mathf.Max(0, allGroups.Count - 1))];
                else
                    editingGroup = null;

                groupsListBox.UpdateListBox(allGroups);
                groupsListBox.SelectedOption = editingGroup;

                UpdateUI();
            }
            /// <summary>
            /// Rebuilds the button bar and, for the selected group, the member slots: filled slots
            /// show the survivor's portrait, framing and display name, empty ones a grey question
            /// mark. The list box is refreshed to pick up renames and the lines are redrawn.
            /// </summary>
            private void UpdateUI()
            {
                ResetGlobalMenuButtons();
                AddGlobalMenuLeftButton("Add Group", OnAddMouseDown);

                if (editingGroup == null)
                {
                    HideRelationshipLines();

                    foreach (GameObject element in groupEditingElements)
                    {
                        element.Deactivate();
                    }

                    AddGlobalMenuRightButton("Close", OnBackButtonMouseDown);
                    return;
                }
                AddGlobalMenuLeftButton("Delete Group", OnDeleteMouseDown);
                AddGlobalMenuLeftButton("Clone Group", OnCloneMouseDown);
                AddGlobalMenuRightButton("Save & Close", OnBackButtonMouseDown);

                foreach (GameObject element in groupEditingElements)
                {
                    element.Activate();
                }

                groupNameInputField.text = editingGroup.Name;

                for (int i = 0; i < survivorPhotos.Count; i++)
                {
                    var image = survivorPhotos[i];
                    var name = survivorNames[i];
                    SurvivorEditor.CustomAgentData agent = editingGroup[i];

                    if (agent != null)
                    {
                        Texture2D tex;
                        Vector4 scaleOffset;
                        PortraitDirector.GetPortraitForAgent(agent.AgentCreator.AgentInProgress, false, out tex, out scaleOffset);

                        image.color = Color.white;
                        image.texture = tex;
                        image.material.SetVector("_ScaleOffset", scaleOffset);
                        name.text = SurvivorManagerGameEntity.ParseSurvivorUIName(agent.AgentCreator.AgentInProgress);
                    }
                    else
                    {
                        image.color = new Color(0.2823529f, 0.2823529f, 0.2823529f);
                        image.texture = questionMarkSprite.texture;
                        image.material.SetVector("_ScaleOffset", PortraitDirector.DefaultPortraitScaleOffset);
                        name.text = "";
                    }
                }

                groupsListBox.Refresh();

                UpdateRelationshipLines();
            }

            /// <summary>
            /// Read on every draw, so a change to the option shows on the next redraw.
            /// </summary>
            private bool ColourBlindMode { get { return AccessibilityManager.IsAccessibilityOptionSet(AccessibilityManager.AccessibilityOptions.ColourBlind); } }

            /// <summary>
            /// Turns every active line off, disables its collider and returns it to the pool.
            /// </summary>
            private void HideRelationshipLines()
            {
                foreach (VectorLine line in activeRelationshipLines)
                {
                    line.active = false;
                    line.vectorObject.GetComponent<MeshCollider>().enabled = false;
                    availableRelationshipLines.Push(line);
                }

                activeRelationshipLines.Clear();
            }
            /// <summary>
            /// Draws one line for each pair of occupied slots once the group has at least two
            /// agents, coloured by predicted relationship and textured by predicted prejudice.
            /// </summary>
            private void UpdateRelationshipLines()
            {
                HideRelationshipLines();

                if (editingGroup == null)
                    return;

                CustomGroup customGroup = editingGroup.CustomGroupCreator;

                if (customGroup.Agents.Count < 2)
                    return;

                // handledPairs.Add fails for a pair already drawn, so each pair gets at most one
                // line.
                HashSet<Pair<RawImage>> handledPairs = new HashSet<Pair<RawImage>>();

                // World position of every portrait, paired with its image; lines run between these
                // points.
                KeyValuePair<RawImage, Vector3>[] setCameraPositions = survivorPhotos.ToDictionary(x => x, x => x.transform.position).ToArray();
                Dictionary<AgentWorldData, HashSet<AgentWorldData>> prejudices = customGroup.GetPredictedPrejudices();
                Dictionary<AgentWorldData, Dictionary<AgentWorldData, RelationshipStates>> relationships = customGroup.GetPredictedRelationships();

                // Maps a portrait to the agent in the same slot, or null for an unknown image or
                // empty slot.
                Func<RawImage, AgentWorldData> imageToData = (img) =>
                {
                    int index = survivorPhotos.IndexOf(img);

                    if (index < 0)
                        return null;

                    if (editingGroup[index] == null || editingGroup[index].AgentCreator == null)
                        return null;

                    return editingGroup[index].AgentCreator.AgentInProgress;
                };
                // Hostile when a1's predicted prejudices include a2; the test is one-way, so it is
                // run in both directions below.
                Func<AgentWorldData, AgentWorldData, bool> getIsHostile = (a1, a2) =>
                {
                    HashSet<AgentWorldData> prejudice;
                    return prejudices.TryGetValue(a1, out prejudice) ? prejudice.Contains(a2) : false;
                };
                // FRIENDS gives 1, LIKE 0.75, DISLIKE 0.25 and ENEMIES 0; a missing entry or any
                // other state gives the neutral 0.5.
                Func<AgentWorldData, AgentWorldData, float> getRelationshipValue = (a1, a2) =>
                {
                    Dictionary<AgentWorldData, RelationshipStates> otherStates;
                    if (!relationships.TryGetValue(a1, out otherStates))
                        return 0.5f;

                    RelationshipStates otherState;
                    if (!otherStates.TryGetValue(a2, out otherState))
                        return 0.5f;

                    switch (otherState)
                    {
                        case RelationshipStates.FRIENDS: return 1;
                        case RelationshipStates.LIKE: return 0.75f;
                        case RelationshipStates.DISLIKE: return 0.25f;
                        case RelationshipStates.ENEMIES: return 0;
                        default: return 0.5f;
                    }
                };

                foreach (KeyValuePair<RawImage, Vector3> imgPair1 in setCameraPositions)
                {
                    foreach (KeyValuePair<RawImage, Vector3> imgPair2 in setCameraPositions)
                    {
                        if (imgPair1.Key == imgPair2.Key)
                            continue;

                        Pair<RawImage> pair = new Pair<RawImage>(imgPair1.Key, imgPair2.Key);
                        AgentWorldData agent1 = imageToData(imgPair1.Key);
                        AgentWorldData agent2 = imageToData(imgPair2.Key);

                        if (agent1 == null || agent2 == null)
                            continue;
                        if (!handledPairs.Add(pair))
                            continue;

                        VectorLine line;
                        // A new line gets its own material copy because its texture is set per
                        // line; the collider, normals, tangents, layer and render camera are set
                        // once at creation.
                        if (availableRelationshipLines.Count == 0)
                        {
                            Material newMat = Instantiate(relationshipLineMaterial);

                            line = new VectorLine("Relationship Line", new Vector3[2], newMat, 1, LineType.Discrete, Joins.None)
                            {
                                textureScale = 32
                            };

                            line.vectorObject.AddComponent<MeshCollider>();
                            line.AddNormals();
                            line.AddTangents();
                            line.layer = CustomContentDirector.LayerObject.layer;
                            line.renderCamera = CustomContentDirector.UICamera;
                        }
                        else
                        {
                            line = availableRelationshipLines.Pop();
                        }

                        Vector3 pos1 = imgPair1.Value;
                        Vector3 pos2 = imgPair2.Value;

                        line.points3[0] = pos1;
                        line.points3[1] = pos2;

                        float relationship = getRelationshipValue(agent1, agent2);

                        Color lineColour;
                        const float brightness = 0.8f;
                        // The relationship value runs across three colours: 0 is red, 0.5 yellow
                        // and 1 green, dimmed to 0.8, or blue, white and yellow undimmed in
                        // colour-blind mode.
                        if (ColourBlindMode)
                        {
                            lineColour = InterpolationUtilities.Lerp3(Color.blue, Color.white, Color.yellow, relationship);
                        }
                        else
                        {
                            lineColour = InterpolationUtilities.Lerp3(Color.red, Color.yellow, Color.green, relationship) * brightness;
                        }
                        // Multiplying a Color by a float scales alpha too, so alpha is put back to
                        // 1 after the dimming.
                        lineColour.a = 1;
                        line.SetColor(lineColour);
                        // Queued one below the queue its shader declares, so the line is drawn
                        // just before objects using that shader's default queue.
                        line.material.renderQueue = line.material.shader.renderQueue - 1;

                        line.active = true;

                        // Both directions hostile gives the double arrow at texture scale 29; one
                        // direction gives the single arrow, and no hostility a solid line.
                        bool hostileToSecond = getIsHostile(agent1, agent2);
                        bool hostileToFirst = getIsHostile(agent2, agent1);

                        line.textureScale = 32;

                        if (hostileToFirst && hostileToSecond)
                        {
                            line.material.mainTexture = relationshipLineDoubleArrow;
                            line.textureScale = 29;
                        }
                        else if (hostileToSecond)
                        {
                            line.material.mainTexture = relationshipLineArrow;
                        }
                        else if (hostileToFirst)
                        {
                            line.material.mainTexture = relationshipLineArrow;
                            // Swapping the endpoints reverses the line so the same arrow texture
                            // runs the other way when only the second agent is hostile.
                            GeneralUtilities.Swap(ref line.points3[0], ref line.points3[1]);
                        }
                        else
                        {
                            line.material.mainTexture = relationshipLineSolid;
                        }

                        float lineOffset = 0.24f;

                        // Drawn along the reverse of the first portrait's forward axis with a 0.24
                        // offset; the mesh is then handed to the collider so the line can be hit
                        // by raycasts.
                        line.DrawFixed3D(-imgPair1.Key.transform.forward, lineOffset, 0);

                        MeshCollider collider = line.vectorObject.GetComponent<MeshCollider>();
                        collider.sharedMesh = line.mesh;
                        collider.enabled = true;

                        activeRelationshipLines.Add(line);
                    }
                }
            }
            /// <summary>
            /// Changes are already saved, so going back hides the editor and returns to the
            /// selection menu.
            /// </summary>
            private void OnBackButtonMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                    return;

                Hide();
                Singleton<CustomContentDirector>.Instance.ShowEditorSelectionMenu();
            }
            /// <summary>
            /// Initialise runs after the container is activated; UpdateUI then draws the current
            /// selection, or the empty state.
            /// </summary>
            public void Show()
            {
                editorContainer.gameObject.Activate();
                Initialise();
                ShowGlobalMenu();
                UpdateUI();
            }
            /// <summary>
            /// The pooled lines are switched off here as well as the container.
            /// </summary>
            public void Hide()
            {
                HideGlobalMenu();
                HideRelationshipLines();
                editorContainer.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Cap on custom content: items and occupations count only custom entries, survivors count
        /// every listed survivor in CreateRandomSurvivor, and groups count every group.
        /// </summary>
        public const int MaximumContentItems = 100;
        [SerializeField] CanvasGroup mainContainer;
        [SerializeField] CanvasGroup editorMenuContainer;
        [SerializeField] FileBrowser fileBrowser;
        [SerializeField] SurvivorEditor survivorEditor;
        [SerializeField] OccupationEditor occupationEditor;
        [SerializeField] ItemEditor itemEditor;
        [SerializeField] GroupEditor groupEditor;
        [SerializeField] GameObject layerObject;
        [SerializeField] Camera uiCamera;
        /// <summary>
        /// Filled by the CacheComponent attribute rather than the inspector; custom sounds are
        /// attached to and played from this emitter.
        /// </summary>
        [MonoBehaviourBase.CacheComponent] private SoundEmitter sfxEmitter;
        [SerializeField] private List<GameObject> disableForClassification;
        [SerializeField] private List<CanvasGroup> disableForTechDemo;
        /// <summary>
        /// File name to clip; a null value marks a file that failed to load, so TryLoadCustomSound
        /// does not try it again.
        /// </summary>
        private Dictionary<string, AudioClip> registeredCustomSounds = new Dictionary<string, AudioClip>(StringComparer.Ordinal);
        /// <summary>
        /// Flashing button sequences, killed as a group by ResetGlobalMenuButtons.
        /// </summary>
        private List<Sequence> runningButtonTweens = new List<Sequence>();

        /// <summary>
        /// Gives other code the emitter that holds every registered custom sound.
        /// </summary>
        public static SoundEmitter CustomEffectSoundEmitter { get { return Instance.sfxEmitter; } }
        /// <summary>
        /// Starts with the whole screen hidden and the survivor, occupation and item editors
        /// closed.
        /// </summary>
        void Start()
        {
            mainContainer.gameObject.Deactivate();

            survivorEditor.Hide();
            occupationEditor.Hide();
            itemEditor.Hide();

            // TechDemo builds dim and lock the listed groups, Classification builds deactivate the
            // listed objects, and any other build leaves them as they are.
            Game.Builds build = Game.Build;
            switch (build)
            {
                case Game.Builds.TechDemo:
                    foreach (CanvasGroup group in disableForTechDemo)
                    {
                        group.alpha = 0.5f;
                        group.interactable = false;
                        group.blocksRaycasts = false;
                    }
                    break;
                case Game.Builds.GOGEvaluation:
                    break;
                case Game.Builds.Classification:
                    disableForClassification.ForEach(x => x.Deactivate());
                    break;
            }
        }
        public static GameObject LayerObject { get { return Instance.layerObject; } }
        public static Camera UICamera { get { return Instance.uiCamera; } }
        /// <summary>
        /// Color.clear means not captured yet: the first left button added records its graphic
        /// colour, and every later non-flashing button is reset to it, undoing colour left over
        /// from a flash on the same slot.
        /// </summary>
        private Color originalButtonColour = Color.clear;
        /// <summary>
        /// Fades the shared button bar in from transparent over 0.2 seconds.
        /// </summary>
        public static void ShowGlobalMenu()
        {
            Instance.globalMenu.alpha = 0;
            Instance.globalMenu.gameObject.Activate();
            Instance.globalMenu.DOFade(1, 0.2f);
        }
        /// <summary>
        /// The bar is deactivated only when the 0.2 second fade out completes.
        /// </summary>
        public static void HideGlobalMenu()
        {
            Instance.globalMenu.DOFade(0, 0.2f).OnComplete(() =>
            {
                Instance.globalMenu.gameObject.Deactivate();
            });
        }
        /// <summary>
        /// Must run before the Add calls: it rewinds both slot counters, removes every listener,
        /// hides every button and kills the flash tweens, which is why each editor's UpdateUI
        /// starts with it.
        /// </summary>
        public static void ResetGlobalMenuButtons()
        {
            Instance.currentLeftButtonIndex = 0;
            Instance.globalMenuLeftButtons.ForEach(x =>
            {
                x.OnMouseButtonDown.RemoveAllListeners();
                x.gameObject.Deactivate();
            });

            Instance.currentRightButtonIndex = 0;
            Instance.globalMenuRightButtons.ForEach(x =>
            {
                x.OnMouseButtonDown.RemoveAllListeners();
                x.gameObject.Deactivate();
            });

            Instance.runningButtonTweens.ClearTweens();
        }
        /// <summary>
        /// Fills the next free left slot. When all slots are taken it logs a warning listing the
        /// current labels and adds nothing.
        /// </summary>
        public static void AddGlobalMenuLeftButton(string text, Action<PointerEventData> onClick, bool flash = false)
        {
            if (Instance.currentLeftButtonIndex >= Instance.globalMenuLeftButtons.Count)
            {
                Query<string> names = Instance.globalMenuLeftButtons.Select(x => x.GetComponentInChildren<TextMeshProUGUI>(true).text);
                string namesStr = string.Empty;
                names.ForEach(0, x => namesStr += x + ", ");
                Debugging.Log($"Couldn't add global left button '{text}'. Current left buttons are: {namesStr}", Dalrolin.Unity.Debugging.MessageTypes.Warning);
                return;
            }

            UIButton button = Instance.globalMenuLeftButtons[Instance.currentLeftButtonIndex++];
            Graphic graphic = button.GetComponent<Graphic>();
            CanvasGroup cg = button.GetComponent<CanvasGroup>();

            if (Instance.originalButtonColour == Color.clear)
            {
                Instance.originalButtonColour = graphic.color;
            }

            // One loop fades to white and full opacity over 0.25 seconds, then back to the
            // original colour over 0.5 seconds while opacity drops to 0.5 over 0.25; SetLoops(-1)
            // repeats it until ResetGlobalMenuButtons clears the tracked tweens.
            if (flash)
            {
                Sequence seq = DOTween.Sequence();
                seq.Append(graphic.DOColor(Color.white, 0.25f));
                seq.Join(cg.DOFade(1, 0.25f));
                seq.Append(graphic.DOColor(Instance.originalButtonColour, 0.5f));
                seq.Join(cg.DOFade(0.5f, 0.25f));
                seq.SetLoops(-1);

                Instance.runningButtonTweens.Add(seq);
            }
            else
            {
                button.GetComponent<Graphic>().color = Instance.originalButtonColour;
            }

            button.gameObject.Activate();
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = text;

            // Slots are reused, so old listeners are removed before the new click handler is
            // attached.
            button.OnMouseButtonDown.RemoveAllListeners();
            button.OnMouseButtonDown.AddListener((x) => onClick(x));
        }
        /// <summary>
        /// Same slot handling as the left buttons, without flashing or colour reset.
        /// </summary>
        public static void AddGlobalMenuRightButton(string text, Action<PointerEventData> onClick)
        {
            if (Instance.currentRightButtonIndex >= Instance.globalMenuRightButtons.Count)
            {
                Query<string> names = Instance.globalMenuRightButtons.Select(x => x.GetComponentInChildren<TextMeshProUGUI>(true).text);
                string namesStr = string.Empty;
                names.ForEach(0, x => namesStr += x + ", ");
                Debugging.Log($"Couldn't add global right button '{text}'. Current right buttons are: {namesStr}", Dalrolin.Unity.Debugging.MessageTypes.Warning);
                return;
            }

            UIButton button = Instance.globalMenuRightButtons[Instance.currentRightButtonIndex++];

            button.gameObject.Activate();
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = text;

            button.OnMouseButtonDown.RemoveAllListeners();
            button.OnMouseButtonDown.AddListener((x) => onClick(x));
        }
        /// <summary>
        /// With removeIfNull a cached null failure entry is removed first; any other existing entry
        /// makes Dictionary.Add throw, so callers register only names they just found absent or
        /// null. The clip is also attached to the effects emitter under the same name that
        /// PlayCustomSound passes.
        /// </summary>
        public static void RegisterCustomSound(string name, AudioClip clip, bool removeIfNull)
        {
            AudioClip oldClip = null;
            if (removeIfNull && Instance.registeredCustomSounds.TryGetValue(name, out oldClip) && oldClip == null)
            {
                Instance.registeredCustomSounds.Remove(name);
            }

            Instance.registeredCustomSounds.Add(name, clip);
            Instance.sfxEmitter.AddSoundEffectToEmitter(name, clip);
        }
        /// <summary>
        /// Plays a registered sound attached to the world camera's transform.
        /// </summary>
        public static void PlayCustomSound(string name, float delay, float volume, bool loop, float fadeInDuration, float fadeAfterSeconds)
        {
            Instance.sfxEmitter.PlayAttachedSound(name, delay, volume, WorldCamera.Instance.transform, loop, fadeAfterSeconds);
        }
        /// <summary>
        /// Initialises the shared file browser on first use with the main custom data folder and
        /// the alternate one when set, switches it to the given mode and rescans. The file mode
        /// stays changed afterwards.
        /// </summary>
        public static string GetCustomFolderIfEmpty(FileBrowser.FileModes fileMode)
        {
            if (!Instance.fileBrowser.Initialised)
            {
                HashSet<string> folders = new HashSet<string>();
                folders.Add(Game.CustomDataPath);
                string altPath = Game.AlternateCustomDataPath;
                if (!string.IsNullOrEmpty(altPath))
                    folders.Add(altPath);

                Instance.fileBrowser.Initialise(folders);
            }

            Instance.fileBrowser.FileMode = fileMode;
            Instance.fileBrowser.Refresh();

            // Matching files exist, so no folder is reported; otherwise the last working directory
            // is returned for a message telling the user where to copy files.
            if (Instance.fileBrowser.FileCount > 0)
                return string.Empty;

            List<string> dirs = Instance.fileBrowser.WorkingDirectories;
            if (dirs.Count == 0)
                return string.Empty;

            return dirs[dirs.Count - 1];
        }
        /// <summary>
        /// Looks in the main custom data folder first, then the alternate one. On a miss the out
        /// path holds the last combination tried, such as the alternate-folder path when one is
        /// set; only an empty filename yields an empty path.
        /// </summary>
        public static bool GetFullPathForCustomAssetFile(string filename, out string path)
        {
            if (string.IsNullOrEmpty(filename))
            {
                path = string.Empty;
                return false;
            }

            path = Path.Combine(Game.CustomDataPath, filename);
            if (File.Exists(path))
                return true;

            string altPath = Game.AlternateCustomDataPath;
            if (!string.IsNullOrEmpty(altPath))
            {
                path = Path.Combine(altPath, filename);

                if (File.Exists(path))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Returns while the browser is already open, so the callback of the session in progress is
        /// kept; otherwise initialises it on first use exactly as GetCustomFolderIfEmpty does.
        /// </summary>
        public static void ShowFileBrowser(Action<string> onAccept, FileBrowser.FileModes fileMode)
        {
            if (Instance.fileBrowser.IsVisible)
                return;

            if (!Instance.fileBrowser.Initialised)
            {
                HashSet<string> folders = new HashSet<string>();
                folders.Add(Game.CustomDataPath);
                string altPath = Game.AlternateCustomDataPath;
                if (!string.IsNullOrEmpty(altPath))
                    folders.Add(altPath);

                Instance.fileBrowser.Initialise(folders);
            }

            Instance.fileBrowser.FileMode = fileMode;
            Instance.fileBrowser.Show(onAccept);
        }
        /// <summary>
        /// Both containers start transparent and fade in together; the caller runs the returned
        /// sequence.
        /// </summary>
        public static Sequence FadeIn(float duration)
        {
            Sequence seq = DOTween.Sequence();

            Instance.mainContainer.alpha = 0;
            Instance.mainContainer.gameObject.Activate();

            Instance.editorMenuContainer.alpha = 0;
            Instance.editorMenuContainer.gameObject.Activate();

            seq.Append(Instance.mainContainer.DOFade(1, duration));
            seq.Join(Instance.editorMenuContainer.DOFade(1, duration));

            return seq;
        }
        /// <summary>
        /// Starts the theme music again and deactivates both containers only once the fade
        /// completes.
        /// </summary>
        public static Sequence FadeOut(float duration)
        {
            Sequence seq = DOTween.Sequence();

            MainMenuManager.FadeInThemeMusic();

            seq.Append(Instance.mainContainer.DOFade(0, duration));
            seq.Join(Instance.editorMenuContainer.DOFade(0, duration));
            seq.OnComplete(() =>
            {
                Instance.mainContainer.gameObject.Deactivate();
                Instance.editorMenuContainer.gameObject.Deactivate();
            });

            return seq;
        }
        /// <summary>
        /// A request is dropped, not queued, while a message is already showing or any transition
        /// is running.
        /// </summary>
        public static void ShowMessage(string title, string text)
        {
            if (Instance.messageContainer.gameObject.activeSelf)
                return;
            if (TransitionManager.AreTransitionsRunning)
                return;

            // Registers HideMessage with the key queue so the interface manager's key handling can
            // close the message; HideMessage removes it again.
            UserInterfaceManager.AddToKeyQueue(HideMessage);

            Instance.messageContainer.alpha = 0;
            Instance.messageContainer.gameObject.Activate();

            Instance.messageTitle.text = title;
            Instance.messageText.text = text;

            Tween tween = Instance.messageContainer.DOFade(1, 0.25f)
                .OnComplete(() =>
                {
                    tween = null;
                });
            // The fade counts as a running transition until its tween completes, which blocks the
            // Open methods and other message calls meanwhile.
            TransitionManager.AddRunningTransition(() => tween == null);
        }
        /// <summary>
        /// Returns false when nothing was hidden, either because no message is showing or a
        /// transition is running.
        /// </summary>
        public static bool HideMessage()
        {
            if (!Instance.messageContainer.gameObject.activeSelf)
                return false;
            if (TransitionManager.AreTransitionsRunning)
                return false;

            UserInterfaceManager.RemoveFromKeyQueue(HideMessage);

            Tween tween = Instance.messageContainer.DOFade(0, 0.25f)
                .OnComplete(() =>
                {
                    tween = null;
                    Instance.messageContainer.gameObject.Deactivate();
                });
            TransitionManager.AddRunningTransition(() => tween == null);

            return true;
        }
        [SerializeField] private CanvasGroup messageContainer;
        [SerializeField] private TextMeshProUGUI messageTitle;
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private CanvasGroup globalMenu;
        [SerializeField] private List<UIButton> globalMenuLeftButtons;
        [SerializeField] private List<UIButton> globalMenuRightButtons;
        private int currentLeftButtonIndex;
        private int currentRightButtonIndex;
        public void OnCloseMessageButtonClick()
        {
            HideMessage();
        }
        /// <summary>
        /// The create button produces a random survivor rather than a blank one.
        /// </summary>
        public void OnCreateNewSurvivorClick()
        {
            survivorEditor.CreateRandomSurvivor();
        }
        /// <summary>
        /// Refreshes the occupation and survivor lists from the loaded templates, then shows the
        /// survivor editor with no fade.
        /// </summary>
        public void OpenSurvivorEditor()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;

            occupationEditor.RefreshAndUpdateCustomContent();
            survivorEditor.RefreshAndUpdateCustomContent();

            editorMenuContainer.gameObject.Deactivate();
            survivorEditor.FadeIn(0);
        }
        /// <summary>
        /// Refreshes occupations first because the editor's Initialise builds its rows from the
        /// first listed occupation.
        /// </summary>
        public void OpenOccupationEditor()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;

            occupationEditor.RefreshAndUpdateCustomContent();

            editorMenuContainer.gameObject.Deactivate();
            occupationEditor.Show();
        }
        /// <summary>
        /// Not available in TechDemo builds.
        /// </summary>
        public void OpenItemEditor()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;
            if (Game.Build == Game.Builds.TechDemo)
                return;

            itemEditor.RefreshAndUpdateCustomContent();

            editorMenuContainer.gameObject.Deactivate();
            itemEditor.Show();
        }
        /// <summary>
        /// Survivors are refreshed first because the group refresh matches saved agents against the
        /// survivor editor's list.
        /// </summary>
        public void OpenGroupEditor()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;

            survivorEditor.RefreshAndUpdateCustomContent();
            groupEditor.RefreshAndUpdateCustomContent();

            editorMenuContainer.gameObject.Deactivate();
            groupEditor.Show();
        }
        /// <summary>
        /// Every editor's close button lands here. The module file is rewritten and the templates
        /// reloaded before the menu shows, so the next Open refresh reads everything saved.
        /// </summary>
        public void ShowEditorSelectionMenu()
        {
            RefreshAndUpdateCustomContent();

            editorMenuContainer.alpha = 1;
            editorMenuContainer.gameObject.Activate();
        }
        /// <summary>
        /// Rewrites the custom module file, then reloads the custom templates from it.
        /// </summary>
        private void RefreshAndUpdateCustomContent()
        {
            ZafehouseDiaries.Data.Module.Core.CustomCoreModule.UpdateModuleFile();
            ModuleLoader.LoadCustomTemplates();
        }
        /// <summary>
        /// Returns the survivor editor's current wrappers, which DestroyCustomAssetIfUnused and the
        /// group editor rely on.
        /// </summary>
        public static void GetCustomAgents(List<SurvivorEditor.CustomAgentData> agents)
        {
            Instance.survivorEditor.GetCustomAgents(agents);
        }
        public static void GetCustomItems(List<ItemEditor.CustomArtifactData> items)
        {
            Instance.itemEditor.GetCustomItems(items);
        }
        /// <summary>
        /// Refreshing both editors first rebuilds every survivor and group wrapper, so the returned
        /// groups reference current survivor wrappers; any selection in those editors is cleared as
        /// a side effect.
        /// </summary>
        public static void GetCustomGroups(List<GroupEditor.CustomGroupData> groups)
        {
            Instance.survivorEditor.RefreshAndUpdateCustomContent();
            Instance.groupEditor.RefreshAndUpdateCustomContent();

            Instance.groupEditor.GetCustomGroups(groups);
        }
        /// <summary>
        /// Releases a texture from the portrait registry only when nothing else uses it: survivors
        /// count if their photo is custom, items if the item is custom, and the caller's own entry
        /// is skipped. Only wrappers currently held by the survivor and item editors are scanned,
        /// and the pooled lists go back to their pool when the using blocks end.
        /// </summary>
        public static void DestroyCustomAssetIfUnused(Texture2D texture, SurvivorEditor.CustomAgentData excludeAgent, ItemEditor.CustomArtifactData excludeItem)
        {
            using (PooledList<SurvivorEditor.CustomAgentData> agents = PooledList<SurvivorEditor.CustomAgentData>.GetFreeCollection())
            using (PooledList<ItemEditor.CustomArtifactData> items = PooledList<ItemEditor.CustomArtifactData>.GetFreeCollection())
            {
                GetCustomAgents(agents);

                for (int i = 0; i < agents.Count; i++)
                {
                    var agent = agents[i];
                    if (excludeAgent != null && agent == excludeAgent)
                        continue;

                    if (agent.PhotoTexture == null) continue;
                    if (!agent.IsCustomPhoto) continue;
                    if (agent.PhotoTexture != texture) continue;

                    return;
                }

                GetCustomItems(items);

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (excludeItem != null && item == excludeItem)
                        continue;

                    if (item.PhotoTexture == null) continue;
                    if (!item.IsCustom) continue;
                    if (item.PhotoTexture != texture) continue;

                    return;
                }

                PortraitDirector.UnregisterCustomPortrait(texture);
            }
        }
        /// <summary>
        /// Percent sign, double quote and backslash are rejected in every name and description
        /// field.
        /// </summary>
        public readonly static string[] InvalidCharacters = new string[]{
            "%",
            "\"",
            "\\",
        };
        /// <summary>
        /// Returns the first reserved string found, in array order, or null for none or for empty
        /// text. A name holding both a quote and a percent sign reports the percent sign, since it
        /// is checked first.
        /// </summary>
        public static string ContainsInvalidCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            for (int i = 0; i < InvalidCharacters.Length; i++)
            {
                if (text.Contains(InvalidCharacters[i]))
                    return InvalidCharacters[i];
            }

            return null;
        }
        /// <summary>
        /// Removes every hash followed by a run of non-space characters, then trims the ends:
        /// "Knife #2" gives "Knife", "Knife #1s" gives "Knife", and "A #b c" gives "A  c" with the
        /// inner double space kept.
        /// </summary>
        private static Regex hashReplaceRegex = new Regex(@"#\S+", RegexOptions.Multiline);
        public static string StripCloneNumber(string name)
        {
            return hashReplaceRegex.Replace(name, "").Trim();
        }
    }
}
