/*
 * Keeps a registry of portrait textures keyed by hash and hands them out for locations, agents,
 * events and items. Built-in textures from the serialized list are parsed once in Start into
 * PortraitData entries, whose attributes come from dot-separated tokens in the texture name.
 * Custom textures are added or removed at run time by RegisterCustomPortrait and
 * UnregisterCustomPortrait. Location and agent lookups pick a random available match, mark it
 * unavailable and write a SerialisedPortraitData string back onto the target, so a later call
 * decodes that string instead of choosing again. Event and item lookups take the first match and
 * remember it in per-name caches. Availability is reset for all portraits after a domain unload,
 * and for a matching subset whenever a location or agent search runs dry.
 */
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// Every static lookup reads the registry through the singleton instance, so built-in portraits
    /// are visible only after InitialisePortraits has run from Start.
    /// </summary>
    public class PortraitDirector : Dalrolin.Unity.Singleton<PortraitDirector>
    {
        /// <summary>
        /// Fallback edit parameters used whenever no portrait is found. The first two components
        /// are 0 and the last two are 1; GetBaseEditParametersForPortrait starts from the same
        /// value and overwrites the last two with its computed ratios.
        /// </summary>
        public static readonly Vector4 DefaultPortraitScaleOffset = new Vector4(0f, 0f, 1f, 1f);

        /// <summary>
        /// Each attribute is its own bit, so a portrait can carry several at once, for example
        /// Female | Young | European. HasAttributes needs every requested bit, while HasAttribute
        /// needs any one of them.
        /// </summary>
        [Flags]
        public enum PortraitAttributes
        {
            None = 0,
            Location = 1 << 0,
            Dilemma = 1 << 1,
            Item = 1 << 2,
            Male = 1 << 3,
            Female = 1 << 4,
            African = 1 << 5,
            Americas = 1 << 6,
            CentralSouthAsia = 1 << 7,
            EastAsian = 1 << 8,
            European = 1 << 9,
            MiddleEastern = 1 << 10,
            Young = 1 << 11,
            MiddleAged = 1 << 12,
            Elderly = 1 << 13
        }

        /// <summary>
        /// One registered portrait: its texture, the attributes used for matching, its edit
        /// parameters, and an availability flag that location and agent selection toggle. Dispose
        /// destroys the texture, so the entry owns its texture once registered.
        /// </summary>
        public class PortraitData : IDisposable
        {
            /// <summary>
            /// Key under which the director stores this entry; for built-in portraits it is the
            /// texture name.
            /// </summary>
            public readonly string PortraitHash;
            public readonly bool IsCustom;
            /// <summary>
            /// Set only for built-in location portraits whose name carries a matching flag token;
            /// otherwise it keeps the enum's default value.
            /// </summary>
            public readonly Assets.Scripts.WorldData.Places.Location.PhotoFlags LocationFlag;
            /// <summary>
            /// Both filenames are the full texture name with underscores turned into dots, which is
            /// what the event and item lookups compare against.
            /// </summary>
            public readonly string DilemmaFileName;
            public readonly string ItemFileName;

            public readonly PortraitAttributes Attributes;
            public readonly Vector4 TextureScaleOffset;

            public Texture2D Texture { get; private set; }
            /// <summary>
            /// Cleared when location or agent selection hands this portrait out, and set again by
            /// ResetPortraitAvailability. Event, item and hash lookups ignore it.
            /// </summary>
            public bool IsAvailable { get; set; }

            private PortraitData()
            {

            }

            /// <summary>
            /// Built-in constructor: an empty hash makes the texture name the key, and isCustom
            /// false makes the attributes come from the name.
            /// </summary>
            public PortraitData(Texture2D portrait) : this(portrait, DefaultPortraitScaleOffset, PortraitAttributes.None, string.Empty, false)
            {
            }

            public PortraitData(Texture2D portrait, Vector4 editParams, PortraitAttributes attribs, string hash, bool isCustom)
            {
                // Custom portraits skip name parsing and keep exactly the attributes passed in.
                if (!isCustom)
                {
                    // The name is split on dots, and each piece is first tried as an attribute
                    // token. A piece that is not one is read according to the type token (loc, dil
                    // or an item category) seen earlier, so the type token must come before it in
                    // the name.
                    string[] strArray = portrait.name.Split(new char[] { '.' });
                    bool isLocationPortrait = false;
                    bool isDilemmaPortrait = false;
                    bool isItemPortrait = false;
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        // Spaces become underscores, so a piece written "middle aged" still
                        // matches the "middle_aged" key.
                        var attribStr = strArray[i].Trim().Replace(" ", "_");
                        PortraitAttributes attrib;
                        if (stringToAttribute.TryGetValue(attribStr, out attrib))
                        {
                            // Matched attributes are OR'ed into whatever was passed in, so several
                            // tokens accumulate.
                            attribs |= attrib;
                            if (attrib == PortraitAttributes.Dilemma)
                            {
                                isDilemmaPortrait = true;
                            }
                            else if (attrib == PortraitAttributes.Location)
                            {
                                isLocationPortrait = true;
                            }
                            else if (attrib == PortraitAttributes.Item)
                            {
                                isItemPortrait = true;
                            }
                            // A piece that matched an attribute is never also used as a location
                            // flag or filename.
                            continue;
                        }

                        // Only non-attribute pieces after "loc" are tried as a flag; a later
                        // matching piece overwrites an earlier one.
                        if (isLocationPortrait)
                        {
                            Assets.Scripts.WorldData.Places.Location.PhotoFlags flags;
                            if (stringToLocationFlag.TryGetValue(attribStr, out flags))
                            {
                                this.LocationFlag = flags;
                            }
                        }
                        else if (isDilemmaPortrait)
                        {
                            // Uses the whole texture name, not the piece. For example,
                            // "dil.young.some_event" becomes "dil.young.some.event"; every
                            // underscore changes, including those inside attribute tokens.
                            this.DilemmaFileName = portrait.name.Replace("_", ".");
                        }
                        else if (isItemPortrait)
                        {
                            // Same conversion for item names, so "food.tin_can" becomes
                            // "food.tin.can".
                            this.ItemFileName = portrait.name.Replace("_", ".");
                        }
                    }
                }

                this.IsCustom = isCustom;
                this.Attributes = attribs;
                this.Texture = portrait;
                this.TextureScaleOffset = editParams;
                // An empty hash falls back to the texture name, which built-in entries rely on.
                // Two built-in textures with the same name would therefore collide on the
                // dictionary Add in InitialisePortraits.
                this.PortraitHash = string.IsNullOrEmpty(hash) ? Texture.name : hash;
                // New entries, including re-registered custom ones, start as available.
                this.IsAvailable = true;
            }

            /// <summary>
            /// Maps name tokens to attributes. The category tokens tool, weapon, ammo, prot, med,
            /// food and vehicle all map to Item, so item portraits are told apart by the rest of
            /// their name rather than by their attributes.
            /// </summary>
            private static readonly StringDictionary<PortraitAttributes> stringToAttribute = new StringDictionary<PortraitAttributes>()
            {
                { "loc", PortraitAttributes.Location },
                { "dil", PortraitAttributes.Dilemma },

                { "male", PortraitAttributes.Male },
                { "female", PortraitAttributes.Female },

                { "african", PortraitAttributes.African },
                { "americas", PortraitAttributes.Americas },
                { "central_south_asian", PortraitAttributes.CentralSouthAsia },
                { "east_asian", PortraitAttributes.EastAsian },
                { "european", PortraitAttributes.European },
                { "middle_eastern", PortraitAttributes.MiddleEastern },

                { "young", PortraitAttributes.Young },
                { "middle_aged", PortraitAttributes.MiddleAged },
                { "elderly", PortraitAttributes.Elderly },

                { "tool", PortraitAttributes.Item },
                { "weapon", PortraitAttributes.Item },
                { "ammo", PortraitAttributes.Item },
                { "prot", PortraitAttributes.Item },
                { "med", PortraitAttributes.Item },
                { "food", PortraitAttributes.Item },
                { "vehicle", PortraitAttributes.Item }
            };

            /// <summary>
            /// Keys are the lowercased names of every PhotoFlags value, which is the form a
            /// location token is compared against.
            /// </summary>
            private static readonly Dictionary<string, Assets.Scripts.WorldData.Places.Location.PhotoFlags> stringToLocationFlag =
                GeneralUtilities.ToDictionary(
                    ((Assets.Scripts.WorldData.Places.Location.PhotoFlags[])Enum.GetValues(typeof(Assets.Scripts.WorldData.Places.Location.PhotoFlags))),
                    x => x.ToString().ToLower(),
                    x => x
                );

            public bool HasAttributes(PortraitAttributes attribs)
            {
                // True only when every requested bit is set, so asking for None matches every
                // portrait.
                return (this.Attributes & attribs) == attribs;
            }

            public bool HasAttribute(PortraitAttributes attrib)
            {
                // True when at least one requested bit is set, so asking for None matches nothing.
                return (this.Attributes & attrib) != 0;
            }

            /// <summary>
            /// Destroys the texture and clears the reference, so a second call does nothing and
            /// Texture reads null afterwards.
            /// </summary>
            public void Dispose()
            {
                if (this.Texture != null)
                {
                    UnityEngine.Object.Destroy(this.Texture); // free memory
                }
                this.Texture = null;
            }
        }

        /// <summary>
        /// Returned by GetPortraits for each match: the texture, its edit parameters, and the
        /// encoded form a caller can store.
        /// </summary>
        public struct PortraitResult
        {
            public readonly Texture2D Texture;
            public readonly Vector4 ScaleOffset;
            public readonly SerialisedPortraitData PortraitData;

            public PortraitResult(Texture2D tex, Vector4 so, SerialisedPortraitData data)
            {
                this.Texture = tex;
                this.ScaleOffset = so;
                this.PortraitData = data;
            }
        }

        /// <summary>
        /// Pipe-separated text form of a portrait reference: the hash, four scale-offset components
        /// with four decimals, and a 1/0 custom flag, each followed by '|'. For example, hash
        /// "abc", offset (0,0,1,1), not custom encodes as "abc|0.0000|0.0000|1.0000|1.0000|0|".
        /// </summary>
        public struct SerialisedPortraitData
        {
            public readonly string Hash;
            public readonly bool IsCustom;
            public readonly Vector4 ScaleOffset;

            public readonly string EncodedValue;
            public readonly bool IsValid;

            public SerialisedPortraitData(string hash, bool isCustom, Vector4 scaleOffset)
            {
                this.Hash = hash;
                this.ScaleOffset = scaleOffset;
                this.EncodedValue = null;
                this.IsValid = false;
                this.IsCustom = isCustom;

                // A null or empty hash leaves IsValid false and EncodedValue null.
                if (string.IsNullOrEmpty(hash)) return;

                // InvariantCulture keeps the decimal separator a dot, so the '|' split and the
                // invariant float parse in the decoding constructor read the value back the same
                // on any locale.
                var epStr = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}|{1:0.0000}|{2:0.0000}|{3:0.0000}", this.ScaleOffset.x, this.ScaleOffset.y, this.ScaleOffset.z, this.ScaleOffset.w);

                this.EncodedValue = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|", this.Hash, epStr, (this.IsCustom ? "1" : "0"));
                this.IsValid = true;
            }

            /// <summary>
            /// Decodes the format written by the other constructor. IsValid becomes true for any
            /// non-empty input, even when fields are missing; absent or unparseable fields keep the
            /// defaults set just below.
            /// </summary>
            public SerialisedPortraitData(string data)
            {
                this.Hash = null;
                this.ScaleOffset = DefaultPortraitScaleOffset;
                this.EncodedValue = null;
                this.IsValid = false;
                this.IsCustom = false;

                if (string.IsNullOrEmpty(data)) return;

                // Shared scratch buffer for field characters. It is grown to twice the input
                // length when too short and is never shrunk, so every decode reuses it.
                if (tempData.Length < data.Length)
                {
                    tempData = new char[data.Length * 2];
                }

                int ptr = 0;
                // Six fields are read in order, each ending at the next '|'. A field with no
                // closing '|' is dropped, because the input runs out before the switch is reached;
                // this is why the encoder also writes a trailing '|'.
                for (int i = 0; i < 6; i++)
                {
                    int tempPtr = 0;

                    while (ptr < data.Length)
                    {
                        var c = data[ptr++];
                        if (c == '|')
                        {
                            switch (i)
                            {
                                case 0: // Hash
                                    this.Hash = new string(tempData, 0, tempPtr);
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                    var str = new string(tempData, 0, tempPtr);
                                    float val = 0f;
                                    // NumberStyles.Any with InvariantCulture accepts the "0.0000"
                                    // form written by the encoder. The break here only leaves the
                                    // switch, so a bad number keeps that component's default and
                                    // parsing moves on to the next field.
                                    if (!float.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
                                    {
                                        break;
                                    }

                                    // Fields 1 to 4 map to vector components 0 to 3, that is x, y,
                                    // z and w.
                                    this.ScaleOffset[i - 1] = val;
                                    break;
                                case 5:
                                    // Any first character other than '0' counts as custom.
                                    this.IsCustom = tempData[0] != '0';
                                    break;
                            }
                            // Leaves the character loop, so the next field starts right after this
                            // '|'.
                            break;
                        }
                        tempData[tempPtr++] = c;
                    }
                }

                // Keeps the input string unchanged rather than re-encoding it.
                this.EncodedValue = data;
                this.IsValid = true;
            }

            public override string ToString()
            {
                return this.EncodedValue;
            }

            static char[] tempData = new char[256];
        }

        /// <summary>
        /// Built-in textures assigned in the Unity inspector; each becomes a PortraitData keyed by
        /// its name.
        /// </summary>
        [SerializeField]
        private List<Texture2D> allPortraits;

        /// <summary>
        /// Registry of built-in and custom portraits keyed by hash, with keys compared ordinally.
        /// </summary>
        private Dictionary<string, PortraitData> portraits = new Dictionary<string, PortraitData>(StringComparer.Ordinal);
        /// <summary>
        /// Caches that map an event photo name or an item filename to the first matching portrait;
        /// they are filled on the first successful lookup.
        /// </summary>
        private Dictionary<string, PortraitData> cachedDilemmaPortraits = new Dictionary<string, PortraitData>(StringComparer.Ordinal);
        private StringDictionary<PortraitData> cachedItemPortraits = new StringDictionary<PortraitData>();

        private bool initialised;

        /// <summary>
        /// Fills the registry before subscribing, so the first domain unload already has entries to
        /// reset.
        /// </summary>
        private void Start()
        {
            this.InitialisePortraits();
            DomainGameEntity.OnPostDomainUnload.AddListener(OnDomainUnload);
        }

        private void OnDomainUnload()
        {
            // The predicate accepts every entry, so after a domain unload every portrait, built-in
            // or custom, is available again.
            ResetPortraitAvailability(data => true);
        }

        private void InitialisePortraits()
        {
            // The guard makes repeated calls no-ops, so the registry is built once per director.
            if (this.initialised)
            {
                return;
            }

            this.portraits.Clear();
            foreach (var portrait in this.allPortraits)
            {
                var data = new PortraitData(portrait);
                // Dictionary.Add throws on a duplicate key, so built-in texture names must be
                // unique.
                this.portraits.Add(data.PortraitHash, data);
            }

            this.initialised = true;
        }

        /// <summary>
        /// Marks every portrait matching the predicate as available. It returns true when at least
        /// one portrait matched, whether or not any was unavailable before; the location and agent
        /// lookups use this to decide whether a retry can succeed.
        /// </summary>
        private static bool ResetPortraitAvailability(Func<PortraitData, bool> predicate)
        {
            var all = Singleton<PortraitDirector>.Instance.portraits.Values
                            .Where(predicate);
            bool somethingWasReset = all.Count > 0;
            foreach (var portrait in all.Consume())
            {
                portrait.IsAvailable = true;
            }
            return somethingWasReset;
        }

        /// <summary>
        /// Marks portraits whose texture is in the set as unavailable, leaving custom entries alone
        /// unless ignoreCustom is false. Matching is by texture reference, so only textures held in
        /// the registry have any effect.
        /// </summary>
        public static void MarkPortraitsAsUnavailable(HashSet<Texture2D> portraitTextures, bool ignoreCustom = true)
        {
            foreach (var data in Singleton<PortraitDirector>.Instance.portraits.Values)
            {
                if (ignoreCustom && data.IsCustom) continue;

                if (portraitTextures.Contains(data.Texture))
                {
                    data.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Event lookup by photo filename: checks the cache, then takes the first Dilemma portrait
        /// whose DilemmaFileName equals the name. Availability is neither checked nor changed, so
        /// many events can share one portrait.
        /// </summary>
        public static bool GetPortraitForEvent(string eventPhotoName, out Texture2D portrait, out Vector4 editParams)
        {
            if (string.IsNullOrEmpty(eventPhotoName))
            {
                portrait = null;
                editParams = DefaultPortraitScaleOffset;
                Debugging.Log("Failed to find photo for event!"); // It's not a big deal this one fails, as some have no photos.
                return false;
            }

            PortraitData data;
            if (Singleton<PortraitDirector>.Instance.cachedDilemmaPortraits.TryGetValue(eventPhotoName, out data))
            {
                portrait = data.Texture;
                editParams = data.TextureScaleOffset;
                return true;
            }

            var attribs = PortraitAttributes.Dilemma;
            // Results are cached only on success, so a name with no portrait is searched again on
            // every call.
            var match = Singleton<PortraitDirector>.Instance.portraits.Values.FirstOrDefault(x => x.HasAttributes(attribs) && x.DilemmaFileName == eventPhotoName);

            if (match == null)
            {
                Debugging.Log("No portrait found for dilemma . Wanted filename: " + eventPhotoName);

                portrait = null;
                editParams = DefaultPortraitScaleOffset;
                return false;
            }

            portrait = match.Texture;
            editParams = match.TextureScaleOffset;

            // This Add cannot collide, because the cache was checked above for the same name.
            Singleton<PortraitDirector>.Instance.cachedDilemmaPortraits.Add(eventPhotoName, match);

            return true;
        }

        /// <summary>
        /// Thin wrapper: a null event throws, while a null or empty PhotoFilename only returns
        /// false through the string overload.
        /// </summary>
        public static bool GetPortraitForEvent(Assets.Scripts.WorldData.Places.Data.TownEvents.Events.BaseEvent @event, out Texture2D portrait, out Vector4 editParams)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("Event cannot be null when getting portrait.");
            }

            return GetPortraitForEvent(@event.PhotoFilename, out portrait, out editParams);
        }

        /// <summary>
        /// Same pattern as the event lookup, using Item portraits and ItemFileName; unlike that
        /// lookup, an empty filename throws instead of returning false.
        /// </summary>
        public static bool GetPortraitForItem(string filename, out Texture2D portrait, out Vector4 editParams)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("Filename cannot be null.");
            }

            PortraitData data;
            if (Singleton<PortraitDirector>.Instance.cachedItemPortraits.TryGetValue(filename, out data))
            {
                portrait = data.Texture;
                editParams = data.TextureScaleOffset;
                return true;
            }

            var attribs = PortraitAttributes.Item;

            portrait = null;
            editParams = DefaultPortraitScaleOffset;

            var match = Singleton<PortraitDirector>.Instance.portraits.Values.FirstOrDefault(x => x.HasAttributes(attribs) && x.ItemFileName == filename);
            if (match == null)
            {
                Debugging.Log("No portrait found for item " + filename + ". Wanted filename: " + filename, Debugging.MessageTypes.Warning);

                portrait = null;
                editParams = DefaultPortraitScaleOffset;
                return false;
            }

            portrait = match.Texture;
            editParams = match.TextureScaleOffset;
            Singleton<PortraitDirector>.Instance.cachedItemPortraits.Add(filename, match);
            return true;
        }

        /// <summary>
        /// A location keeps its portrait in PortraitFileName. If that string decodes, the portrait
        /// is reused as-is; otherwise a new one is chosen and written back.
        /// </summary>
        public static bool GetPortraitForLocation(Assets.Scripts.WorldData.Places.Location location, out Texture2D portrait, out Vector4 editParams)
        {
            if (location == null)
            {
                throw new ArgumentNullException("Location cannot be null when getting portrait.");
            }

            if (!string.IsNullOrEmpty(location.PortraitFileName) && DecodePortraitData(location.PortraitFileName, out portrait, out editParams))
            {
                return true;
            }

            var attribs = PortraitAttributes.Location;
            var flag = location.PhotoFlag;
            // Only available Location portraits with the location's PhotoFlag qualify. Random
            // picks one of them, and null means none are left.
            var match = Singleton<PortraitDirector>.Instance.portraits.Values
                            .Where(x => x.IsAvailable)
                            .Where(x => x.HasAttributes(attribs) && x.LocationFlag == flag)
                            .Random();

            if (match == null)
            {
                // All images assigned? Make the ones of this location type available again and reuse them.
                if (!ResetPortraitAvailability(x => x.HasAttributes(attribs) && x.LocationFlag == flag))
                {
                    // Reset returning false means no portrait of this type exists at all, so a
                    // retry could not succeed.
                    Debugging.Log("[PORTRAITS] Could not find portrait for location -- no valid portraits.", Debugging.MessageTypes.Warning);

                    // Set to defaults
                    portrait = null;
                    editParams = DefaultPortraitScaleOffset;
                    return false;
                }

                // The reset made at least one matching portrait available, so this second call
                // finds a match and does not recurse again.
                return GetPortraitForLocation(location, out portrait, out editParams);
            }

            portrait = match.Texture;
            editParams = match.TextureScaleOffset;
            // Taking the portrait out of the pool spreads different images across locations until
            // the pool is reset.
            match.IsAvailable = false;
            // Storing the encoded reference makes later calls for this location return the same
            // portrait through DecodePortraitData.
            location.PortraitFileName = new SerialisedPortraitData(match.PortraitHash, match.IsCustom, editParams).EncodedValue;
            return true;
        }

        /// <summary>
        /// Agent lookup runs in up to three stages: gender, age and appearance; then gender only;
        /// then a reset of the full-match pool and one retry of the full match. A saved
        /// PortraitFileName that decodes skips all of them.
        /// </summary>
        public static bool GetPortraitForAgent(Assets.Scripts.WorldData.Agents.AgentWorldData agent, bool matchGenderOnly, out Texture2D portrait, out Vector4 editParams)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("Agent cannot be null when getting portrait.");
            }

            if (!string.IsNullOrEmpty(agent.Identity.PortraitFileName) && DecodePortraitData(agent.Identity.PortraitFileName, out portrait, out editParams))
            {
                return true;
            }

            var attribs = PortraitAttributes.None;

            // An unrecognised gender adds no bit, so in the gender-only pass attribs is None,
            // which HasAttribute never matches.
            switch (agent.Personal.Gender.Flag)
            {
                case Assets.Scripts.WorldData.Templates.Agents.Demographics.GenderDemographic.Flags.MALE:
                    attribs |= PortraitAttributes.Male;
                    break;
                case Assets.Scripts.WorldData.Templates.Agents.Demographics.GenderDemographic.Flags.FEMALE:
                    attribs |= PortraitAttributes.Female;
                    break;
            }

            // Match first on gender, age and appearance and then gender only (fail-safe)
            if (!matchGenderOnly)
            {
                // An unrecognised age or appearance adds nothing, so fewer bits are required. For
                // example, Male | Young with no appearance bit matches any young male portrait.
                switch (agent.Personal.AgeGroup.Flag)
                {
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AgeDemographic.Flags.YOUNG:
                        attribs |= PortraitAttributes.Young;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AgeDemographic.Flags.MIDDLE_AGED:
                        attribs |= PortraitAttributes.MiddleAged;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AgeDemographic.Flags.ELDERLY:
                        attribs |= PortraitAttributes.Elderly;
                        break;
                }

                switch (agent.Personal.Appearance.Flag)
                {
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_A:
                        attribs |= PortraitAttributes.African;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_F:
                        attribs |= PortraitAttributes.Americas;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_B:
                        attribs |= PortraitAttributes.CentralSouthAsia;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_C:
                        attribs |= PortraitAttributes.EastAsian;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_D:
                        attribs |= PortraitAttributes.European;
                        break;
                    case Assets.Scripts.WorldData.Templates.Agents.Demographics.AppearanceDemographic.Flags.GROUP_E:
                        attribs |= PortraitAttributes.MiddleEastern;
                        break;
                }
            }

            // The full pass requires every bit in attribs. In the gender-only pass attribs holds
            // at most one gender bit, and HasAttribute requires that bit.
            PortraitData match = null;
            if (!matchGenderOnly)
            {
                // First time is gender + age + appearance
                match = Singleton<PortraitDirector>.Instance.portraits.Values
                            .Where(x => x.IsAvailable)
                            .Where(x => x.HasAttributes(attribs))
                            .Random();
            }
            else
            {
                // Second time is with gender only
                match = Singleton<PortraitDirector>.Instance.portraits.Values
                            .Where(x => x.IsAvailable)
                            .Where(x => x.HasAttribute(attribs))
                            .Random();
            }

            if (match == null)
            {
                // The nested call runs with matchGenderOnly true, so it never resets anything. On
                // failure it logs a warning and returns false, and this pass goes on to the reset.
                if (!matchGenderOnly && GetPortraitForAgent(agent, true, out portrait, out editParams)) // Gender only fail-safe
                    return true;
                if (!matchGenderOnly)
                {
                    // Not even just gender works? Make the matching portraits available again and retry.
                    if (!ResetPortraitAvailability(x => x.HasAttributes(attribs)))
                    {
                        Debugging.LogAlways("[PORTRAITS] Could not find portrait for agent -- no valid portraits.", Debugging.MessageTypes.Error);

                        // Set to defaults
                        portrait = null;
                        editParams = DefaultPortraitScaleOffset;
                        return false;
                    }

                    // The reset only covers portraits matching the full attribute set. After it,
                    // at least one full match is available, so this retry succeeds on its first
                    // query.
                    return GetPortraitForAgent(agent, false, out portrait, out editParams);
                }

                // Reached only from the gender-only pass, which never resets availability.
                Debugging.LogAlways("[PORTRAITS] Could not find portrait for agent (gender match only) -- no valid portraits.", Debugging.MessageTypes.Warning);

                // Set to defaults
                portrait = null;
                editParams = DefaultPortraitScaleOffset;
                return false;
            }

            portrait = match.Texture;
            editParams = match.TextureScaleOffset;
            // As with locations, the chosen portrait leaves the pool and its encoded reference is
            // saved on the agent's identity for reuse.
            match.IsAvailable = false;
            agent.Identity.PortraitFileName = new SerialisedPortraitData(match.PortraitHash, match.IsCustom, editParams).EncodedValue;
            return true;
        }

        /// <summary>
        /// Linear search by texture reference. An unregistered texture gives the default pair,
        /// whose Value is null, so the method returns false.
        /// </summary>
        public static bool IsCustomPortrait(Texture2D texture)
        {
            var p = Singleton<PortraitDirector>.Instance.portraits.FirstOrDefault(x => x.Value.Texture == texture).Value;
            if (p == null)
            {
                return false;
            }

            return p.IsCustom;
        }

        public static string GetHashForPortrait(Texture2D texture)
        {
            // Returns the key of the first entry holding this texture, or the default pair's null
            // key when none does.
            return Singleton<PortraitDirector>.Instance.portraits.FirstOrDefault(x => x.Value.Texture == texture).Key;
        }

        /// <summary>
        /// Collects every portrait that passes the custom/built-in filter and has all bits of at
        /// least one of the given sets. An empty list matches nothing, and passing false for both
        /// include flags also yields nothing.
        /// </summary>
        public static void GetPortraits(IList<PortraitAttributes> attributes, bool includeCustom, bool includeBuiltIn, List<PortraitResult> results)
        {
            Singleton<PortraitDirector>.Instance.portraits
                .Values.ToQuery()
                .WhereSelect(x =>
                    {
                        // Skip custom textures
                        if (!includeCustom && x.IsCustom)
                        {
                            return false;
                        }

                        if (!includeBuiltIn && !x.IsCustom)
                        {
                            return false;
                        }

                        // Match specific attributes
                        for (int i = 0; i < attributes.Count; i++)
                        {
                            if (x.HasAttributes(attributes[i]))
                            {
                                return true;
                            }
                        }
                        return false;
                    },
                    x => new PortraitResult(x.Texture, x.TextureScaleOffset, new SerialisedPortraitData(x.PortraitHash, x.IsCustom, x.TextureScaleOffset)))
                .CopyTo(results);
        }

        /// <summary>
        /// Single-set variant: a portrait must carry every bit in attributes, so None returns every
        /// portrait that passes the custom/built-in filter.
        /// </summary>
        public static void GetPortraits(PortraitAttributes attributes, bool includeCustom, bool includeBuiltIn, List<PortraitResult> results)
        {
            Singleton<PortraitDirector>.Instance.portraits
                .Values.ToQuery()
                .WhereSelect(x =>
                {
                    // Skip custom textures
                    if (!includeCustom && x.IsCustom)
                    {
                        return false;
                    }

                    if (!includeBuiltIn && !x.IsCustom)
                    {
                        return false;
                    }

                    if (!x.HasAttributes(attributes))
                    {
                        return false;
                    }

                    return true;
                },
                x => new PortraitResult(x.Texture, x.TextureScaleOffset, new SerialisedPortraitData(x.PortraitHash, x.IsCustom, x.TextureScaleOffset)))
            .CopyTo(results);
        }

        /// <summary>
        /// Direct lookup by registry key; unlike the location and agent lookups, it leaves
        /// availability untouched.
        /// </summary>
        public static bool GetPortrait(string hash, out Texture2D texture, out Vector4 editParams)
        {
            PortraitData data;
            if (!Singleton<PortraitDirector>.Instance.portraits.TryGetValue(hash, out data))
            {
                texture = null;
                editParams = DefaultPortraitScaleOffset;
                return false;
            }

            texture = data.Texture;
            editParams = data.TextureScaleOffset;
            return true;
        }

        /// <summary>
        /// Removes the first registry entry holding this texture and destroys the texture. The
        /// search does not check IsCustom.
        /// </summary>
        public static void UnregisterCustomPortrait(Texture2D texture)
        {
            if (texture == null)
            {
                Debugging.Log("[PORTRAITS] Can't unregister null portrait.", Debugging.MessageTypes.Warning);
                return;
            }

            var hash = Singleton<PortraitDirector>.Instance.portraits
                            .FirstOrDefault(x => x.Value.Texture == texture);

            // A texture not in the registry yields the default pair, with a null key and a null
            // value.
            if (string.IsNullOrEmpty(hash.Key) || hash.Value == null)
            {
                Debugging.Log("[PORTRAITS] Portrait is not registered. Nothing to do.", Debugging.MessageTypes.Warning);
                return;
            }

            Singleton<PortraitDirector>.Instance.portraits.Remove(hash.Key);
            UnityEngine.Object.Destroy(hash.Value.Texture);

            Debugging.Log("[PORTRAITS] Portrait '" + hash.Key + "' was unregistered and texture destroyed.", Debugging.MessageTypes.Warning);
        }

        /// <summary>
        /// Adds a custom portrait under filename, which also becomes its hash. If the name is taken
        /// and overwrite is false, the existing entry is kept and the new texture is not stored,
        /// though the result carries the caller's editParams. With overwrite, the old entry is
        /// removed and its texture destroyed before the new one is added.
        /// </summary>
        public static SerialisedPortraitData RegisterCustomPortrait(PortraitAttributes attributes, string filename, Texture2D texture, Vector4 editParams, bool overwrite)
        {
            PortraitData data;
            if (Singleton<PortraitDirector>.Instance.portraits.TryGetValue(filename, out data))
            {
                if (!overwrite)
                {
                    return new SerialisedPortraitData(data.PortraitHash, data.IsCustom, editParams);
                }
                Singleton<PortraitDirector>.Instance.portraits.Remove(filename);
                // Removing the entry before disposing it means the registry never points at a
                // destroyed texture.
                data.Dispose();
            }

            // isCustom true skips name parsing, so the caller's attributes are the only ones this
            // portrait gets.
            data = new PortraitData(texture, editParams, attributes, filename, true);
            Singleton<PortraitDirector>.Instance.portraits.Add(filename, data);

            return new SerialisedPortraitData(data.PortraitHash, data.IsCustom, editParams);
        }

        /// <summary>
        /// Computes the last two edit components for fitting a texture into a frame (938x899 by
        /// default). Each axis gets texture size divided by frame size, then both are scaled so the
        /// larger ratio becomes 1. For example, a 1876x899 texture gives ratios (2, 1); x is
        /// larger, so both are multiplied by 938/1876 = 0.5, giving z = 1 and w = 0.5. The offsets
        /// stay 0.
        /// </summary>
        public static Vector4 GetBaseEditParametersForPortrait(Texture2D texture, Vector2 frameSize = default(Vector2))
        {
            var outputParams = new Vector4(0f, 0f, 1f, 1f);
            // A zero frameSize, the parameter's default, selects the standard frame.
            if (frameSize == Vector2.zero)
            {
                frameSize = new Vector2(938f, 899f);
            }

            var sizeVec = new Vector2(texture.width, texture.height);
            var sizeRat = new Vector2(sizeVec.x / frameSize.x, sizeVec.y / frameSize.y);
            if (sizeRat.x > sizeRat.y)
            {
                sizeRat *= frameSize.x / sizeVec.x;
            }
            else
            {
                sizeRat *= frameSize.y / sizeVec.y;
            }

            outputParams.z = sizeRat.x;
            outputParams.w = sizeRat.y;

            return outputParams;
        }

        /// <summary>
        /// Turns a stored reference string back into a texture and edit parameters. A known hash
        /// returns the registered texture. An unknown hash marked custom is loaded from the custom
        /// content path and registered on the spot with no attributes. Anything else returns false.
        /// </summary>
        public static bool DecodePortraitData(string data, out Texture2D portrait, out Vector4 editParams)
        {
            portrait = null;
            editParams = DefaultPortraitScaleOffset;

            try
            {
                var sgpd = new SerialisedPortraitData(data);
                if (!sgpd.IsValid)
                {
                    Debug.LogWarning("[USER DATA - PORTRAITS] Decode failed, data is invalid!");
                    return false;
                }

                // Check if it's even there, if not, fall back to normal flow
                PortraitData pd;
                // A non-empty string with no '|' decodes as valid but with a null Hash; the lookup
                // then throws, and the catch below reports it as a decode error.
                if (!Singleton<PortraitDirector>.Instance.portraits.TryGetValue(sgpd.Hash, out pd))
                {
                    // Check if it's a custom one, if so, try to load it now
                    string path;
                    if (sgpd.IsCustom && CustomContentDirector.GetFullPathForCustomAssetFile(sgpd.Hash, out path))
                    {
                        portrait = TextureLoader.LoadTexture(path, true);
                        // Registering under the saved hash lets later decodes of the same string
                        // find the portrait in the registry instead of loading the file again.
                        RegisterCustomPortrait(PortraitAttributes.None, sgpd.Hash, portrait, sgpd.ScaleOffset, false);
                    }
                    else
                    {
                        Debug.LogWarning("[USER DATA - PORTRAITS] Decode failed, portrait doesn't exist: " + data);
                        return false;
                    }
                }
                else
                {
                    portrait = pd.Texture;
                }
                // Edit parameters come from the stored string rather than the registry entry, so
                // each saved reference keeps its own framing.
                editParams = sgpd.ScaleOffset;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during decoding, loading or registering is logged, and the method
                // returns false.
                Debug.LogError("[USER DATA - PORTRAITS] Decode Error " + ex);
            }
            return false;
        }
    }
}
