/*
 * Renders one diary entry as a UI block of text, an optional image and an optional underline, and
 * owns the shared store of the generated diary images. UpdateLayout is the entry point: it looks
 * up the image for an (imageHash, imageTag) pair in the static SpriteMetaData database. If no live
 * sprite is stored, it builds one, either from live world data (recording reconstruction data) or
 * from reconstruction data loaded from a save. It then lays out the text and image rects, sizing
 * the text around the image. SpriteMetaData.Serialise and Deserialise move that database through
 * save data. Reuse and recycle hooks subscribe this object to content changes and to sprite-added
 * events.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using static Assets.Scripts.WorldData.Agents.StatusData;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.Shelf;
using DG.Tweening;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Serialisation;
using Dalrolin.Serialisation.Encoding;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.IO;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;
using static ZafehouseDiaries.Unity.UserInterface.CustomContentDirector;

#endregion

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// A pooled UI object bound to a DiaryEntryGameEntity; the nested types hold the image store
    /// and the records used to rebuild images, and the instance members handle layout, fade-in and
    /// click handling.
    /// </summary>
    public class DiaryEntryUserInterfaceObject : UserInterfaceObject<DiaryEntryGameEntity>
    {
        /// <summary>
        /// Image slot size, converted into real dimensions by
        /// DiaryWorldControl.GetImageSizeForLayout during layout.
        /// </summary>
        public enum ImageLayoutSizes
        {
            Full,
            ThreeQuarters,
            Half,
            Quarter
        }

        /// <summary>
        /// How text and image share the block; when an image exists and TextOnly is passed in,
        /// UpdateLayout picks one of the two side-by-side modes at random.
        /// </summary>
        public enum LayoutModes
        {
            TextOnly,
            ImageOnly,
            TextLeftImageRight,
            TextRightImageLeft
        }

        /// <summary>
        /// Tag strings that form the inner key of the sprite database and select the generation
        /// branch in UpdateLayout's switch.
        /// </summary>
        public static class ImageTags
        {
            public const string LocationPhoto       = "LocationPhoto";
            public const string LocationMap         = "LocationMap";
            public const string LocationBreach      = "LocationBreach";
            public const string LocationDefend      = "LocationDefend";
            public const string AgentPhoto          = "AgentPhoto";
            public const string AgentDeathPhoto     = "AgentDeathPhoto";
            public const string MultiAgentDeathPhoto= "MultiAgentDeathPhoto";
            public const string DilemmaDocument     = "DilemmaDocument";
            public const string ShelfItemDiscoveryPhoto = "ShelfItemDiscoveryPhoto";
            public const string NoteDiscoveryPhoto  = "NoteDiscoveryPhoto";
            public const string ItemImage           = "ItemImage";
            public const string GenericImage = "GenericImage";

            /// <summary>
            /// Lazily filled so each entry type's name is formatted only once and then reused.
            /// </summary>
            private static Dictionary<Type, string> cachedGenericImagesNames = new Dictionary<Type, string>();
            /// <summary>
            /// Entry's type name forms the generic image name, in the format GenericImage_<TYPE_NAME>
            /// </summary>
            public static string EntryToGenericImageName(Entry entry)
            {
                // Uses the runtime type, so each subclass gets its own name; an entry whose type
                // is named SearchEntry yields "GenericImage_SearchEntry".
                Type entryType = entry.GetType();
                string bundleName;
                if (!cachedGenericImagesNames.TryGetValue(entryType, out bundleName))
                {
                    bundleName = string.Format("GenericImage_{0}", entryType.Name);
                    cachedGenericImagesNames.Add(entryType, bundleName);
                }

                return bundleName;
            }

            /// <summary>
            /// In Serialise, metadata under one of these tags is written without its sprite and
            /// only if it has reconstruction data. Metadata under any other tag keeps its sprite,
            /// which is encoded as a texture. Every constant declared above is in this set.
            /// </summary>
            public static readonly HashSet<string> ReconstructableImageTags = new HashSet<string>
            {
                LocationPhoto,
                NoteDiscoveryPhoto,
                ShelfItemDiscoveryPhoto,
                ItemImage,
                DilemmaDocument,
                AgentPhoto,
                AgentDeathPhoto,
                MultiAgentDeathPhoto,
                LocationDefend,
                LocationBreach,
                LocationMap,
                GenericImage
            };

            /// <summary>
            /// ReleaseSpriteInDatabase returns early for these tags, so their sprites survive a
            /// release; RemoveSpriteFromDatabase and CleanUp still dispose them.
            /// </summary>
            public static readonly HashSet<string> UnreleaseableImageTags = new HashSet<string>
            {
                NoteDiscoveryPhoto,
                ShelfItemDiscoveryPhoto
            };
        }

        /// <summary>
        /// Parallel lists serialised as JSON reconstruction data: index i of every list describes
        /// the same agent. Single-agent photos use index 0 of every list. The multi-death photo
        /// fills only the portrait, name and first overlay lists.
        /// </summary>
        public class PortraitReconstructionData
        {
            public List<string>  AgentPortraitData   = new List<string>();
            public List<string>  AgentOverlayName    = new List<string>();
            public List<string>  AgentOverlay2Name   = new List<string>();
            public List<Color>   AgentOverlay2Colour = new List<Color>();
            public List<string>  AgentNames          = new List<string>();
            public List<bool>    AgentIsDead         = new List<bool>();
        }

        /// <summary>
        /// A record of a location map snapshot, serialised as JSON reconstruction data.
        /// UpdateLayout passes a fresh record to MapCamera's snapshot call with InSavingMode on,
        /// then serialises it. After a load it deserialises the record and passes it back in to
        /// redraw the same picture.
        /// </summary>
        public class LocationSnapshotReconstructionData
        {
            public class PartitionData
            {
                public Vector3 Position;
                public float Level;
            }

            public class DoorData
            {
                public Vector3 Position1;
                public Vector3 Position2;
                public bool Breached;
                public bool Arrow;
            }

            public class IconData
            {
                public string ImageName;
                public Vector3 LocalPosition;
                public Vector3 LocalRotation;
                public Vector2 Size;
                public Vector3 Scale;
                public DoorData Door;
                public PartitionData Partition;
            }

            /// <summary>
            /// UpdateLayout sets this to true only around the first capture and turns it back off
            /// before the record is serialised.
            /// </summary>
            [NonSerialized]
            public bool InSavingMode;

            /// <summary>
            /// Hash of the Location to look up in the active sector when rebuilding; for breach and
            /// defend images this differs from the database key, which is the diary entry's hash.
            /// </summary>
            public ulong LocationHash;
            public List<IconData> Icons = new List<IconData>();
            public List<PartitionData> BloodPartitions = new List<PartitionData>();
            public List<DoorData> BreachedDoors = new List<DoorData>();
            public string BackgroundTextureName;

            public LocationSnapshotReconstructionData() { }
            public LocationSnapshotReconstructionData(ulong locationHash)
            {
                LocationHash = locationHash;
            }

            /// <summary>
            /// Records the icon's sprite name and its rect transform's local position, rotation,
            /// size and scale. It also records the door endpoints or the partition centre when one
            /// is given; Breached and Arrow stay false on doors saved here.
            /// </summary>
            public void SaveIcon(Image placedIcon, Entrance door, Partition partition = null)
            {
                IconData iconData = new IconData
                {
                    ImageName       = placedIcon.sprite.name,
                    LocalPosition   = placedIcon.rectTransform.localPosition,
                    LocalRotation   = placedIcon.rectTransform.localEulerAngles,
                    Size            = placedIcon.rectTransform.sizeDelta,
                    Scale           = placedIcon.rectTransform.localScale
                };
                if (door != null)
                {
                    iconData.Door = new DoorData
                    {
                        Position1    = door.Position1,
                        Position2    = door.Position2
                    };
                }
                if (partition != null)
                {
                    iconData.Partition = new PartitionData
                    {
                        Position = partition.Spatial.GetCentre()
                    };
                }

                Icons.Add(iconData);
            }

            /// <summary>
            /// Stores the partition's centre point and level rather than a reference, so the record
            /// stays plain data that JSON can carry.
            /// </summary>
            public void SaveBloodPartition(Partition partition, float level)
            {
                PartitionData partitionData = new PartitionData
                {
                    Position = partition.Spatial.GetCentre(),
                    Level    = level
                };
                BloodPartitions.Add(partitionData);
            }

            /// <summary>
            /// Unlike SaveIcon's door data, this keeps the breached and arrow flags that the caller
            /// passes.
            /// </summary>
            public void SaveBreachedDoor(Entrance door, bool breached, bool arrow)
            {
                DoorData doorData = new DoorData
                {
                    Position1 = door.Position1,
                    Position2 = door.Position2,
                    Breached = breached,
                    Arrow = arrow
                };
                BreachedDoors.Add(doorData);
            } 
        }

        /// <summary>
        /// One stored image: the sprite, its tag and an optional reconstruction string. The static
        /// members form a two-level database (hash, then tag) that every diary entry object reads.
        /// Change events fire when an item is added or filled in.
        /// </summary>
        public class SpriteMetaData : IDisposable
        {
            public class SpriteMetaDataEvent : UnityEvent<ulong, SpriteMetaData> { }

            /// <summary>
            /// Setters are private, so outside code changes these only through the static database
            /// methods; the serialiser writes them directly.
            /// </summary>
            public string ImageTag { get; private set; }
            public Sprite Sprite { get; private set; }
            /// <summary>
            /// Null or empty means the image cannot be rebuilt from save data, only regenerated
            /// from live world data.
            /// </summary>
            public string ReconstructionData { get; private set; }

            /// <summary>
            /// Outer key is the hash of the referenced world object or diary entry; inner buckets
            /// made by AddSpriteToDatabase compare tags ordinally.
            /// </summary>
            private static Dictionary<ulong, Dictionary<string, SpriteMetaData>> imageDatabase = new Dictionary<ulong, Dictionary<string, SpriteMetaData>>();

            /// <summary>
            /// Maps each sprite to its encoded string, so a texture is encoded once per sprite;
            /// CleanUp(true) destroys these sprites and textures and empties the map.
            /// </summary>
            private static Dictionary<Sprite, string> cachedSpriteSerialisationData = new Dictionary<Sprite, string>();
            /// <summary>
            /// Guards the one-time registration of the Sprite converters with JSONFormatter, done
            /// from either Serialise or Deserialise.
            /// </summary>
            private static bool serialisationInitialised;
            /// <summary>
            /// Fired by ReplaceSpriteInDatabase; the entry objects here listen only to the Added
            /// event.
            /// </summary>
            public static SpriteMetaDataEvent OnSpriteMetaDataReplaced = new SpriteMetaDataEvent();
            /// <summary>
            /// Fired on every AddSpriteToDatabase call, including when the tag already existed and
            /// the stored metadata was kept.
            /// </summary>
            public static SpriteMetaDataEvent OnSpriteMetaDataAdded = new SpriteMetaDataEvent();

            /// <summary>
            /// Produces "&lt;base64 texture&gt;|xMin|yMin|xMax|yMax|mips". A mipmapped sprite whose
            /// rect runs from (0,0) to (256,128) ends in "|0.0000|0.0000|256.0000|128.0000|True". A
            /// null or non-Sprite input gives an empty string.
            /// </summary>
            private static string SerialiseSprite(object data)
            {
                Sprite sprite = data as Sprite;
                if (sprite == null)
                {
                    return string.Empty;
                }

                string textureAndRect;
                if (cachedSpriteSerialisationData.TryGetValue(sprite, out textureAndRect))
                {
                    return textureAndRect;
                }

                using (SharedStringBuilder textureBuilder = SharedStringBuilder.GetSharedStringBuilder())
                {
                    string textureBase64 = Base64.Encode(TextureSaver.Save(sprite.texture));
                    textureBuilder.Append(textureBase64);
                    // Invariant culture keeps '.' as the decimal separator on every machine,
                    // matching the invariant parse in DeserialiseSprite.
                    string spriteRect = string.Format(CultureInfo.InvariantCulture, "|{0:0.0000}|{1:0.0000}|{2:0.0000}|{3:0.0000}|{4}", 
                        sprite.rect.xMin, sprite.rect.yMin, sprite.rect.xMax, sprite.rect.yMax, sprite.texture.mipmapCount > 1);
                    textureBuilder.Append(spriteRect);

                    textureAndRect = textureBuilder.ToString();
                    cachedSpriteSerialisationData.Add(sprite, textureAndRect);
                    return textureAndRect;
                }
            }

            /// <summary>
            /// Reads tokens by position: 0 is the texture, 1–4 are the rect edges, 5 is the mipmap
            /// flag. Missing tokens leave a zero rect edge or hadMips true, and extra tokens are
            /// ignored. Null or empty data returns null.
            /// </summary>
            private static object DeserialiseSprite(string data)
            {
                if (string.IsNullOrEmpty(data)) { return null; }

                string[] textureAndRect = data.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                byte[] textureBytes = null;
                Rect spriteRect = new Rect();
                bool hadMips = true;
                for (int i = 0; i < textureAndRect.Length; i++)
                {
                    string current = textureAndRect[i];
                    switch (i)
                    {
                        case 0: textureBytes        = Base64.Decode(current); break;
                        case 1: spriteRect.xMin     = float.Parse(current, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                        case 2: spriteRect.yMin     = float.Parse(current, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                        case 3: spriteRect.xMax     = float.Parse(current, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                        case 4: spriteRect.yMax     = float.Parse(current, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                        case 5: hadMips             = bool.Parse(current); break;
                        default: break;
                    }
                }
                
                // LoadImage resizes the texture to the decoded image, so the initial dimensions do
                // not survive; hadMips decides whether a mip chain is allocated.
                Texture2D texture = new Texture2D(4, 4, TextureFormat.DXT5, hadMips);
                texture.LoadImage(textureBytes);
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 16;
                // The pivot is the sprite's centre, matching sprites built elsewhere for the
                // diary.
                return Sprite.Create(texture, spriteRect, new Vector2(0.5f, 0.5f));
            }

            /// <summary>
            /// Writes one save entry per non-empty hash bucket. Sprites under reconstructable tags
            /// are nulled first, so only their reconstruction strings are written. Reconstructable
            /// entries without such strings are left out. All other sprites go through
            /// SerialiseSprite. Every nulled sprite is restored afterwards.
            /// </summary>
            public static void Serialise(IDictionary<string, string> saveData)
            {
                if (!serialisationInitialised)
                {
                    // Register sprite serialisation methods to JSONFormatter
                    // Sprite (class) texture will be serialised, but not tag/meta
                    JSONFormatter.RegisterCustomSerialisationMethods<Sprite>(SerialiseSprite, DeserialiseSprite);
                    serialisationInitialised = true;
                }

                // One entry object is reused across buckets; this works because each bucket is
                // turned into a string before Metadata is cleared for the next.
                SerialisedImageDatabaseEntry serialisedEntry = new SerialisedImageDatabaseEntry();
                // As usual, use ordinal comparison for save data - we don't want there to be a difference
                // between world hosts (e.g., Windows vs Linux)
                serialisedEntry.Metadata = new Dictionary<string, SpriteMetaData>(StringComparer.Ordinal);

                int i = 0;
                // Snapshot of the sprite held by each metadata item with reconstruction data, null
                // sprites included. The restore loop at the end puts back exactly what was nulled
                // below.
                Dictionary<SpriteMetaData, Sprite> nullReferences = imageDatabase.AsQuery()
                                                                                  .SelectMany(x => x.Value)
                                                                                  .Where(x => !string.IsNullOrEmpty(x.Value.ReconstructionData))
                                                                                  .ToDictionary(x => x.Value, x => x.Value.Sprite, includeNulls: true);
                // Start by replacing sprites with serialisation data in our metadata 
                foreach (KeyValuePair<ulong, Dictionary<string, SpriteMetaData>> databaseEntry in imageDatabase)
                {
                    serialisedEntry.Hash = databaseEntry.Key;
                    serialisedEntry.Metadata.Clear();
                    foreach (KeyValuePair<string, SpriteMetaData> metaData in databaseEntry.Value)
                    {
                        if (ImageTags.ReconstructableImageTags.Contains(metaData.Key))
                        {
                            // A reconstructable image with no reconstruction string cannot be
                            // rebuilt after a load, so it is not written; UpdateLayout regenerates
                            // it from live data instead.
                            if (string.IsNullOrEmpty(metaData.Value.ReconstructionData)) { continue; }
                            else
                            {
                                // Replace the sprite with a null reference
                                // This will temporarily break SpriteMetaData...
                                metaData.Value.Sprite = null;
                            }
                        }
                        serialisedEntry.Metadata.Add(metaData.Key, metaData.Value);
                    }
                    if (serialisedEntry.Metadata.Count > 0) // Just don't bother if no images are saved in this bucket
                    {
                        // The counter only advances on buckets that were written: three buckets
                        // where the second has nothing to save give keys
                        // DiarySpriteDatabaseEntry_0 and DiarySpriteDatabaseEntry_1.
                        saveData.Add(string.Format("{0}_{1}", diarySpriteDBSaveKey, i++), JSONFormatter.Serialise(serialisedEntry, true));
                    }
                }

                // Undoes the nulling above, so the live database shows no change after saving.
                foreach (KeyValuePair<SpriteMetaData, Sprite> nullReference in nullReferences)
                {
                    nullReference.Key.Sprite = nullReference.Value;
                }
            }

            /// <summary>
            /// Prefix of every save key written by Serialise; Deserialise selects keys by
            /// StartsWith on this prefix.
            /// </summary>
            private const string diarySpriteDBSaveKey = "DiarySpriteDatabaseEntry";

            /// <summary>
            /// Disposes the whole current database and the encode cache, then loads every prefixed
            /// bucket. Reconstructable items come back with a null sprite and their reconstruction
            /// string, which UpdateLayout detects and fills via ReplaceSpriteInDatabase. Two
            /// buckets with the same hash make Add throw.
            /// </summary>
            public static void Deserialise(IDictionary<string, string> saveData)
            {
                CleanUp(true);
                if (!serialisationInitialised)
                {
                    // Register sprite serialisation methods to JSONFormatter
                    // (c.f. aforementioned notes in Serialise())
                    JSONFormatter.RegisterCustomSerialisationMethods<Sprite>(SerialiseSprite, DeserialiseSprite);
                    serialisationInitialised = true;
                }

                foreach (KeyValuePair<string, string> data in saveData)
                {
                    if (data.Key.StartsWith(diarySpriteDBSaveKey))
                    {
                        // The Sprite converter registered above turns each encoded
                        // non-reconstructable sprite back into a new texture and sprite.
                        SerialisedImageDatabaseEntry entry = JSONFormatter.Deserialise<SerialisedImageDatabaseEntry>(data.Value);
                        imageDatabase.Add(entry.Hash, entry.Metadata);
                    }
                }
            }

            /// <summary>
            /// The JSON shape of one saved bucket: its hash and the tag-to-metadata map.
            /// </summary>
            private class SerialisedImageDatabaseEntry
            {
                public ulong Hash;
                public Dictionary<string, SpriteMetaData> Metadata;
            }

            /// <summary>
            /// Runs before the first use of SpriteMetaData and ties the database's lifetime to the
            /// domain: every domain unload disposes all stored sprites and the encode cache.
            /// </summary>
            static SpriteMetaData()
            {
                DomainGameEntity.OnPostDomainUnload.AddListener(OnDomainUnload);
            }

            private static void OnDomainUnload()
            {
                CleanUp(true);
            }

            /// <summary>
            /// Creates the hash bucket on first use. If the tag is already present, the stored
            /// metadata is kept and the passed sprite and reconData are not stored. The Added event
            /// fires either way with the stored metadata.
            /// </summary>
            public static void AddSpriteToDatabase(Sprite sprite, ulong hash, string tag, string reconData = null)
            {
                Dictionary<string, SpriteMetaData> spriteMetaCollection;
                if (!imageDatabase.TryGetValue(hash, out spriteMetaCollection))
                {
                    spriteMetaCollection = new Dictionary<string, SpriteMetaData>(StringComparer.Ordinal);
                    imageDatabase.Add(hash, spriteMetaCollection);
                }

                SpriteMetaData metadata;
                if (!spriteMetaCollection.TryGetValue(tag, out metadata))
                {
                    metadata = new SpriteMetaData(sprite, tag, reconData);
                    spriteMetaCollection.Add(tag, metadata);
                }

                OnSpriteMetaDataAdded.Invoke(hash, metadata);
            }

            public static void AddSpriteToDatabase(Sprite sprite, IHashable reference, string tag, string reconData = null)
            {
                AddSpriteToDatabase(sprite, reference.Hash, tag, reconData);
            }

            /// <summary>
            /// Only fills an existing item whose sprite is null, as after a load or a release; it
            /// throws when there is no item or a sprite is already set.
            /// </summary>
            public static void ReplaceSpriteInDatabase(Sprite sprite, ulong hash, string tag)
            {
                SpriteMetaData metadata;
                if (!TryGetSpriteMetaData(hash, tag, out metadata))
                {
                    throw new Exception("Metadata must already exist to do replace operation!");
                }
                if (metadata.Sprite != null)
                {
                    throw new Exception("Cannot replace sprite -- one already exists!");
                }
                metadata.Sprite = sprite;
                OnSpriteMetaDataReplaced.Invoke(hash, metadata);
            }

            /// <summary>
            /// Destroys the sprite and its texture but keeps the item and its reconstruction
            /// string. The next UpdateLayout then sees no sprite plus reconstruction data and
            /// rebuilds it through ReplaceSpriteInDatabase.
            /// </summary>
            public static void ReleaseSpriteInDatabase(ulong hash, string tag)
            {
                if (ImageTags.UnreleaseableImageTags.Contains(tag)) { return; }

                SpriteMetaData metadata;
                if (TryGetSpriteMetaData(hash, tag, out metadata))
                {
                    metadata.Release();
                }
            }

            /// <summary>
            /// Drops the item and disposes it; a missing hash or tag is ignored, and an emptied
            /// bucket stays in the database.
            /// </summary>
            public static void RemoveSpriteFromDatabase(IHashable reference, string tag)
            {
                Dictionary<string, SpriteMetaData> spriteMetaCollection;
                ulong hash = reference.Hash;
                if (!imageDatabase.TryGetValue(hash, out spriteMetaCollection))
                {
                    return;
                }

                SpriteMetaData metadata;
                if (!spriteMetaCollection.TryGetValue(tag, out metadata))
                {
                    return;
                }

                spriteMetaCollection.Remove(tag);
                metadata.Dispose();
            }

            public static bool TryGetSpriteFromDatabase(IHashable reference, string tag, out Sprite sprite)
            {
                return TryGetSpriteFromDatabase(reference.Hash, tag, out sprite);
            }

            /// <summary>
            /// Finds the item for a hash and tag regardless of whether its sprite is set; the out
            /// value is null when it returns false.
            /// </summary>
            private static bool TryGetSpriteMetaData(ulong hash, string tag, out SpriteMetaData metadata)
            {
                metadata = null;
                Dictionary<string, SpriteMetaData> spriteMetaCollection;
                if (!imageDatabase.TryGetValue(hash, out spriteMetaCollection))
                {
                    return false;
                }

                if (!spriteMetaCollection.TryGetValue(tag, out metadata))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Returns false both when no item exists and when the item's sprite is null (loaded
            /// from save or released).
            /// </summary>
            public static bool TryGetSpriteFromDatabase(ulong hash, string tag, out Sprite sprite)
            {
                sprite = null;
                SpriteMetaData metadata;
                if (!TryGetSpriteMetaData(hash, tag, out metadata))
                {
                    return false;
                }

                if (metadata.Sprite == null)
                {
                    return false;
                }

                sprite = metadata.Sprite;
                return true;
            }

            /// <summary>
            /// Returns false when no item exists or its reconstruction string is null or empty.
            /// </summary>
            public static bool TryGetReconstructionDataFromDatabase(ulong hash, string tag, out string reconData)
            {
                reconData = null;
                SpriteMetaData metadata;
                if (!TryGetSpriteMetaData(hash, tag, out metadata))
                {
                    return false;
                }
                
                if (string.IsNullOrEmpty(metadata.ReconstructionData))
                {
                    return false;
                }

                reconData = metadata.ReconstructionData;
                return true;
            }

            /// <summary>
            /// True only when a live, non-null sprite is stored for the reference's hash and tag.
            /// </summary>
            public static bool DoesSpriteExist(IHashable reference, string tag)
            {
                Sprite sprite;
                return TryGetSpriteFromDatabase(reference, tag, out sprite);
            }

            /// <summary>
            /// Disposes every item, destroying its sprite and texture, and empties the database.
            /// With the flag set, it also destroys each cached encoded sprite that, together with
            /// its texture, is still non-null, and empties the cache.
            /// </summary>
            public static void CleanUp(bool clearSerialisationCache)
            {
                foreach (KeyValuePair<ulong, Dictionary<string, SpriteMetaData>> database in imageDatabase)
                {
                    foreach (KeyValuePair<string, SpriteMetaData> metaCollection in database.Value)
                    {
                        metaCollection.Value.Dispose();
                    }
                    database.Value.Clear();
                }
                imageDatabase.Clear();

                if (clearSerialisationCache)
                {
                    // Destroy the cached sprites and their corresponding textures as well
                    foreach (KeyValuePair<Sprite, string> spriteComponents in cachedSpriteSerialisationData)
                    {
                        if (spriteComponents.Key != null && spriteComponents.Key.texture != null)
                        {
                            Destroy(spriteComponents.Key.texture);
                            Destroy(spriteComponents.Key);
                        }
                    }
                    cachedSpriteSerialisationData.Clear();
                }
            }

            private SpriteMetaData() { }

            public SpriteMetaData(Sprite sprite, string tag, string reconData)
            {
                Sprite = sprite;
                ImageTag = tag;
                ReconstructionData = reconData;
            }

            /// <summary>
            /// Destroys the texture and then the sprite; the reference is cleared even when nothing
            /// was set.
            /// </summary>
            public void Release()
            {
                if (Sprite != null)
                {
                    if (Sprite.texture != null)
                    {
                        Destroy(Sprite.texture);
                    }
                    Destroy(Sprite);
                }
                Sprite = null;
            }

            /// <summary>
            /// Unlike Release, also blanks the tag and reconstruction string, so the item can no
            /// longer be rebuilt.
            /// </summary>
            public void Dispose()
            {
                Release();
                ImageTag = string.Empty;
                ReconstructionData = string.Empty;
            }
        }

        /// <summary>
        /// Gap between image and text, used in the wrapping rectangles of the side-by-side layouts.
        /// </summary>
        private const float imagePadding = 0.005f;
        /// <summary>
        /// Vertical margin added to the top offset and height of the text wrapping rectangles.
        /// </summary>
        private const float marginPadding = 0.005f;
        /// <summary>
        /// Serialized default; UpdateLayout overwrites it whenever an image is shown.
        /// </summary>
        [SerializeField]
        private ImageLayoutSizes imageLayoutSize = ImageLayoutSizes.Half;

        [SerializeField]
        private LayoutModes layout;
        public LayoutModes Layout { get { return this.layout; } }

        public ImageLayoutSizes ImageSize { get { return this.imageLayoutSize; } }
        /// <summary>
        /// Reads back the rotation UpdateLayout gave the image: either the passed value or a random
        /// tilt.
        /// </summary>
        public Vector3 ImageRotation { get { return this.imageMain.transform.localEulerAngles; } }

        /// <summary>
        /// Fetched lazily by the Transform getter when still unset.
        /// </summary>
        [CacheComponent]
        private RectTransform rectTransform;
        public RectTransform Transform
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

        public Vector2 Position
        {
            get { return this.Transform.anchoredPosition; }
        }

        public Vector2 Size
        {
            get { return this.Transform.rect.size; }
        }

        /// <summary>
        /// Height is negated so the rect extends downward from the anchored position: position (0,
        /// -1.2) and size (2, 0.5) give Rect(0, -1.2, 2, -0.5).
        /// </summary>
        public Rect Bounds
        {
            get
            {
                Vector2 pos = this.Position;
                Vector2 size = this.Size;
                return new Rect(pos.x, pos.y, size.x, -size.y);
            }
        }
        /// <summary>
        /// Bounds captured after the first sizing pass in UpdateLayout, before the image placement
        /// changes the rects; reset on recycle.
        /// </summary>
        public Rect TextOnlyBounds { get; private set; }

        [SerializeField]
        private TextMeshProUGUI textMeshMain;

        [SerializeField]
        private Image imageMain;

        [SerializeField]
        private Image inputHandlerMain;

        [SerializeField]
        private Image underlineMain;

        /// <summary>
        /// The text and image rects whose active members' union sets the block's height.
        /// </summary>
        private RectTransform[] allContentTransforms;
        /// <summary>
        /// Set during UpdateLayout so that the Added events fired synchronously by its own database
        /// calls are ignored by this object's OnSpriteAdded; other entries still receive them.
        /// </summary>
        private bool performingLayoutUpdate;
        /// <summary>
        /// Non-null only while a FadeIn sequence runs; its completion callback clears it.
        /// </summary>
        private Sequence fadeInTween;
        private float fadeInValue;
        private Action textClickCallback;

        /// <summary>
        /// Builds the content rect array before any layout can run. It subscribes to the entity's
        /// reuse and recycle events, then calls the reuse handler directly, so a fresh object
        /// starts with the same listeners as a reused one.
        /// </summary>
        protected override void OnUserInterfaceObjectAwake()
        {
            base.OnUserInterfaceObjectAwake();
            this.allContentTransforms = new[]
            {
                this.textMeshMain.rectTransform,
                this.imageMain.rectTransform
            };

            Entity.OnGameEntityReuseEvent.AddListener(OnGameEntityReuse);
            Entity.OnGameEntityRecycleEvent.AddListener(OnGameEntityRecycle);

            OnGameEntityReuse();
        }

        // In situations where diary polaroids or texts are displayed before the POI has loaded,
        // such as on a briefing, reactivate when the Sprite is ready
        private void OnSpriteAdded(ulong hash, SpriteMetaData metadata)
        {
            // Each guard below narrows the event to this entry's own image: same tag, same hash,
            // and a sprite not already shown.
            if (this.performingLayoutUpdate) { return; }
            if (metadata == null) { return; }
            DiaryEntryGameEntity.FormattedEntryData entryData = Entity.EntryData;
            if (entryData == null) { return; }
            if (string.IsNullOrEmpty(entryData.ImageTag)) { return; }
            if (metadata.ImageTag != entryData.ImageTag) { return; }
            if (hash != entryData.ImageHash) { return; }
            if (this.imageMain.sprite == metadata.Sprite) { return; }

            // Logged because the old sprite is not destroyed here when it is overwritten.
            if(this.imageMain.sprite != null)
            {
                Dalrolin.Unity.Debugging.LogAlways("[DIARY - SPRITE] Replacing a sprite that isn't destroyed! Current sprite may be leaked.", Dalrolin.Unity.Debugging.MessageTypes.Error);
            }

            this.imageMain.sprite = metadata.Sprite;
        }

        // Scaffold method for diary layout data - delegates to primary 
        // layout method
        public void UpdateLayout(float pageWidth, DiaryWorldControl.EntryLayoutData layoutData)
        {
            // This overload requires layout data; callers without it use the primary overload
            // directly.
            if (layoutData == null)
            {
                throw new ArgumentNullException("Can't update layout without layout data. Use other overload with manual arguments.");
            }

            // Always uses the stored rotation, so reopening a page keeps each image's tilt.
            UpdateLayout(pageWidth, layoutData.IsNew, layoutData.Layout, layoutData.ImageLayoutSize, true, layoutData.ImageRotation, layoutData.ImageReferenceHash, layoutData.ImageReferenceTag, layoutData.Underline, layoutData.BottomMargin, layoutData.LocationReferenceHash);
        }
        // Primary layout method
        public void UpdateLayout(float pageWidth, bool isNew, LayoutModes imageLayoutMode, ImageLayoutSizes layoutSize, bool useImageRotation, Vector3 imageRotation, ulong imageHash, string imageTag, bool underline, float bottomMargin, ulong locationHash)
        {
            // Set first so that database events raised while generating the sprite below are
            // ignored by OnSpriteAdded; it is cleared at the end and before the exception.
            this.performingLayoutUpdate = true;
            // New entries start fully transparent, and FadeIn brings them up; existing entries
            // show at full opacity immediately.
            float opacity = isNew ? 0.0f : 1.0f;
            if (!string.IsNullOrEmpty(imageTag))
            {
                Sprite sprite = null;
                ImageLayoutSizes localLayoutSize = layoutSize;

                string reconData;
                // Looked up first because it chooses the branch in each case: rebuild from this
                // string and replace, or generate from live data and add.
                bool reconstructReferenceAvailable = SpriteMetaData.TryGetReconstructionDataFromDatabase(imageHash, imageTag, out reconData);

                // The switch runs only when no live sprite is stored. After a load, an AgentPhoto
                // item holds a null sprite and its JSON, so the lookup fails, recon is available,
                // and the rebuild branch fills the item. Here an item exists with a null sprite,
                // so ReplaceSpriteInDatabase does not throw.
                if (!SpriteMetaData.TryGetSpriteFromDatabase(imageHash, imageTag, out sprite) || (sprite == null && reconstructReferenceAvailable))
                {
                    switch (imageTag)
                    {
                        // Always generated from the live location and stored without
                        // reconstruction data, so Serialise leaves it out and it is regenerated
                        // after a load. An unknown hash leaves sprite null and ends in the
                        // exception below.
                        case ImageTags.LocationPhoto:
                            Location locationPhotoRef = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, imageHash);
                            if (locationPhotoRef == null) { break; }

                            Texture2D locationPortraitTexture;
                            Vector4 locationPortaitTransform;
                            
                            PortraitDirector.GetPortraitForLocation(locationPhotoRef, out locationPortraitTexture, out locationPortaitTransform);
                            sprite = DiaryImageCamera.GeneratePolaroid(locationPortraitTexture, locationPortaitTransform, locationPhotoRef.Address);
                            SpriteMetaData.AddSpriteToDatabase(sprite, locationPhotoRef, ImageTags.LocationPhoto);
                            break;

                        case ImageTags.LocationMap:
                            if(reconstructReferenceAvailable)
                            {
                                // The record's LocationHash, not imageHash, finds the location;
                                // the saved background name is passed back so the rebuilt map uses
                                // the same background.
                                LocationSnapshotReconstructionData reconstructionRecord = JSONFormatter.Deserialise<LocationSnapshotReconstructionData>(reconData);
                                Location locationRef = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, reconstructionRecord.LocationHash);
                                LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(locationRef);
                                LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, null, reconstructionRecord);
                                sprite = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, locationRef, 0, reconstructionRecord.BackgroundTextureName).First;
                                Destroy(snapshotTexture);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, ImageTags.LocationMap);
                            }
                            else
                            {
                                Location locationRef = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, imageHash);
                                if (locationRef != null)
                                {
                                    LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(locationRef);
                                    LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                    // The record is filled during the capture while InSavingMode
                                    // is on. The background name returned alongside the sprite is
                                    // stored in it before it is serialised as this image's
                                    // reconstruction data.
                                    LocationSnapshotReconstructionData reconstructionRecord = new LocationSnapshotReconstructionData(locationRef.Hash);
                                    reconstructionRecord.InSavingMode = true;
                                    var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, null, reconstructionRecord);
                                    var locationData = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, locationRef, 0);
                                    sprite = locationData.First;
                                    reconstructionRecord.BackgroundTextureName = locationData.Second;
                                    Destroy(snapshotTexture);
                                    reconstructionRecord.InSavingMode = false;
                                    SpriteMetaData.AddSpriteToDatabase(sprite, locationRef, ImageTags.LocationMap, JSONFormatter.Serialise(reconstructionRecord, true));
                                }
                            }
                            // These forced layouts apply only when the sprite was generated in
                            // this call; when it came from the database the caller's mode and size
                            // are used.
                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Half;
                            break;

                        case ImageTags.LocationBreach:
                            if(reconstructReferenceAvailable)
                            {
                                LocationSnapshotReconstructionData reconstructionRecord = JSONFormatter.Deserialise<LocationSnapshotReconstructionData>(reconData);
                                Location locationRef = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, reconstructionRecord.LocationHash);
                                LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(locationRef);
                                LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, null, reconstructionRecord);
                                sprite = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, locationRef, 1, reconstructionRecord.BackgroundTextureName).First;
                                Destroy(snapshotTexture);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, ImageTags.LocationBreach);
                            }
                            else
                            {
                                // Keyed by the last breach entry in the diary with this hash; the
                                // snapshot is taken of that entry's location, and the entry itself
                                // is passed to the capture.
                                MissionBreachEntry breachEntryRef = Hashing.FindLastHashableOfType<MissionBreachEntry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                if (breachEntryRef != null)
                                {
                                    LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(breachEntryRef.Location);
                                    LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                    LocationSnapshotReconstructionData reconstructionRecord = new LocationSnapshotReconstructionData(breachEntryRef.Location.Hash);
                                    reconstructionRecord.InSavingMode = true;
                                    var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, breachEntryRef, reconstructionRecord);
                                    var locationData = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, breachEntryRef.Location, 1);
                                    sprite = locationData.First;
                                    reconstructionRecord.BackgroundTextureName = locationData.Second;
                                    Destroy(snapshotTexture);
                                    reconstructionRecord.InSavingMode = false;
                                    SpriteMetaData.AddSpriteToDatabase(sprite, breachEntryRef, ImageTags.LocationBreach, JSONFormatter.Serialise(reconstructionRecord, true));
                                }
                            }
                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Full;
                            break;

                        case ImageTags.LocationDefend:
                            if(reconstructReferenceAvailable)
                            {
                                LocationSnapshotReconstructionData reconstructionRecord = JSONFormatter.Deserialise<LocationSnapshotReconstructionData>(reconData);
                                Location locationRef = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, reconstructionRecord.LocationHash);
                                LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(locationRef);
                                LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, null, reconstructionRecord);
                                sprite = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, locationRef, 2, reconstructionRecord.BackgroundTextureName).First;
                                Destroy(snapshotTexture);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, ImageTags.LocationDefend);
                            }
                            else
                            {
                                // Same scheme as the breach case, keyed by the last matching
                                // defence entry and capturing its location.
                                ZombieDefenseEntry defendEntryRef = Hashing.FindLastHashableOfType<ZombieDefenseEntry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                if (defendEntryRef != null)
                                {
                                    LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(defendEntryRef.Location);
                                    LocationWorldControl locationUserInterface = locationEntity.UserInterface;
                                    LocationSnapshotReconstructionData reconstructionRecord = new LocationSnapshotReconstructionData(defendEntryRef.Location.Hash);
                                    reconstructionRecord.InSavingMode = true;
                                    var snapshotTexture = MapCamera.Instance.TakeLocationMapSnapshotImmediate(locationUserInterface, true, true, defendEntryRef, reconstructionRecord);
                                    var locationData = DiaryImageCamera.GenerateLocationSnapshot(snapshotTexture, defendEntryRef.Location, 2);
                                    sprite = locationData.First;
                                    reconstructionRecord.BackgroundTextureName = locationData.Second;
                                    Destroy(snapshotTexture);
                                    reconstructionRecord.InSavingMode = false;
                                    SpriteMetaData.AddSpriteToDatabase(sprite, defendEntryRef, ImageTags.LocationDefend, JSONFormatter.Serialise(reconstructionRecord, true));
                                }
                            }
                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Full;
                            break;

                        case ImageTags.AgentPhoto:
                        case ImageTags.AgentDeathPhoto:
                            if (reconstructReferenceAvailable)
                            {
                                // Rebuilds from index 0 of the stored lists only: decoded
                                // portrait, names and overlay textures looked up by name. This
                                // works even when the agent no longer exists.
                                PortraitReconstructionData deserialisedReconPortraits = JSONFormatter.Deserialise<PortraitReconstructionData>(reconData);
                                Texture2D temporarilyHeldImage;
                                Vector4 imageTransform;
                                PortraitDirector.DecodePortraitData(deserialisedReconPortraits.AgentPortraitData[0], out temporarilyHeldImage, out imageTransform);

                                bool isDead = deserialisedReconPortraits.AgentIsDead[0];
                                Texture2D overlayTexture = SurvivorManagerUserInterfaceObject.GetOverlayTextureByName(deserialisedReconPortraits.AgentOverlayName[0]);
                                Texture2D overlay2Texture = SurvivorManagerUserInterfaceObject.GetOverlayTextureByName(deserialisedReconPortraits.AgentOverlay2Name[0]);
                                Color overlay2Colour = deserialisedReconPortraits.AgentOverlay2Colour[0];

                                sprite = DiaryImageCamera.GeneratePolaroid(temporarilyHeldImage, imageTransform, deserialisedReconPortraits.AgentNames[0], 
                                    isDead ? DiaryImageCamera.Saturation.Dead : DiaryImageCamera.Saturation.Survivor,
                                    overlayTexture, // temporarily held, since agent may not exist
                                    overlay2Texture,    // ^^^^
                                    overlay2Colour);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, imageTag);
                            }
                            else
                            {
                                AgentWorldData agentRef;
                                // The pooled list is seeded with the survivors and extended with
                                // the morgue and the last arriving agent, so photos of dead or
                                // newly arrived agents are found; the using block returns it.
                                using (PooledList<AgentWorldData> potentialAgentRefs = PooledList<AgentWorldData>.GetFreeCollection(DomainGameEntity.CurrentModel.Survivors))
                                {
                                    potentialAgentRefs.AddRange(DomainGameEntity.CurrentModel.ActiveSector.Agents.Morgue);
                                    if (NewArrivalDirector.LastArrivingAgent != null)
                                    {
                                        potentialAgentRefs.Add(NewArrivalDirector.LastArrivingAgent);
                                    }
                                    agentRef = Hashing.FindFirstHashableOfType<AgentWorldData>(potentialAgentRefs, imageHash);
                                }
                                // No matching agent leaves sprite null, which ends in the
                                // exception after the switch.
                                if (agentRef == null) { break; }

                                Texture2D dummyPortraitTexture;
                                Vector4 dummyPortraitTransform;
                                PortraitDirector.GetPortraitForAgent(agentRef, false, out dummyPortraitTexture, out dummyPortraitTransform);

                                // Records everything the rebuild branch reads, with overlay names
                                // stored as "" when no overlay texture exists.
                                PortraitReconstructionData reconstructableFields = new PortraitReconstructionData
                                {
                                    AgentPortraitData = { agentRef.Identity.PortraitFileName },
                                    AgentNames        = { agentRef.Identity.FullName },
                                    AgentIsDead       = { agentRef.Status.IsDead }
                                };

                                Texture2D overlayTexture = SurvivorManagerUserInterfaceObject.GetOverlayTextureForAgent(agentRef, false);
                                reconstructableFields.AgentOverlayName.Add(overlayTexture == null ? "" : overlayTexture.name);
                                Texture2D overlay2Texture = SurvivorManagerUserInterfaceObject.GetOverlayTextureForAgent(agentRef, true);
                                Color overlay2Colour = SurvivorManagerUserInterfaceObject.GetInfectionOverlayColourForAgent(agentRef, agentRef.Status.IsDead);
                                reconstructableFields.AgentOverlay2Name.Add(overlay2Texture == null ? "" : overlay2Texture.name);
                                reconstructableFields.AgentOverlay2Colour.Add(overlay2Colour);

                                sprite = DiaryImageCamera.GeneratePolaroid(dummyPortraitTexture, dummyPortraitTransform, agentRef.Identity.FullName, 
                                    agentRef.Status.IsDead ? DiaryImageCamera.Saturation.Dead : DiaryImageCamera.Saturation.Survivor,
                                    overlayTexture,
                                    overlay2Texture,
                                    overlay2Colour);
                                SpriteMetaData.AddSpriteToDatabase(sprite, agentRef, imageTag, JSONFormatter.Serialise(reconstructableFields, true));
                            }
                            break;

                        case ImageTags.NoteDiscoveryPhoto:
                        case ImageTags.ShelfItemDiscoveryPhoto:
                            {
                                string data = reconData;
                                // Both tags look in the player's shelf; they are unreleasable, so
                                // their sprites stay until removed or cleaned up.
                                ShelfItem sharedOrNoteRef = Hashing.FindFirstHashableOfType<ShelfItem>(DomainGameEntity.CurrentModel.Player.Shelf.AllShelfItems, imageHash);
                                
                                if (sharedOrNoteRef == null) { break; }
                                if (sharedOrNoteRef is ShelfNote)
                                {
                                    bool overflow = false;
                                    // The previous reconstruction string is passed in and the
                                    // returned one stored, so a rebuilt note is generated from the
                                    // same data as the first one.
                                    data = DiaryImageCamera.GenerateNote(sharedOrNoteRef.FinalText, data, out sprite, out overflow);
                                    if (reconstructReferenceAvailable)
                                    {
                                        SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, imageTag);
                                    }
                                    else
                                    {
                                        SpriteMetaData.AddSpriteToDatabase(sprite, sharedOrNoteRef, imageTag, data);
                                    }

                                    // The overflow flag from note generation is forwarded so the
                                    // note is marked as overflowing.
                                    if (overflow)
                                    {
                                        NotesEnvelopeWorldControl.MarkNoteAsOverflow(sharedOrNoteRef as ShelfNote);
                                    }

                                    imageLayoutMode = LayoutModes.ImageOnly;
                                    localLayoutSize = ImageLayoutSizes.ThreeQuarters;
                                }
                                else if (sharedOrNoteRef is ShelfObject) // Object or Sharable
                                {
                                    // Shelf objects use a fixed discovery photo chosen by the
                                    // item's flag, stored without reconstruction data, and keep
                                    // the caller's layout.
                                    sprite = ShelfItemWorldControl.GetDiscoveryPhotoForShelfItem(sharedOrNoteRef.Flag);
                                    SpriteMetaData.AddSpriteToDatabase(sprite, sharedOrNoteRef, imageTag);
                                }
                                else break;

                                break;
                            }

                        case ImageTags.MultiAgentDeathPhoto:
                            if (reconstructReferenceAvailable)
                            {
                                // Every rebuilt polaroid uses dead saturation and only the first
                                // overlay, matching what the fresh branch records.
                                PortraitReconstructionData deserialisedReconPortraits = JSONFormatter.Deserialise<PortraitReconstructionData>(reconData);

                                List<DiaryImageCamera.MultiPolaroidData> polaroidsData = new List<DiaryImageCamera.MultiPolaroidData>();
                                for (int i = 0; i < deserialisedReconPortraits.AgentPortraitData.Count; i++)
                                {
                                    string agentPortraitData = deserialisedReconPortraits.AgentPortraitData[i];
                                    string agentName = deserialisedReconPortraits.AgentNames[i];
                                    string agentOverlay = deserialisedReconPortraits.AgentOverlayName[i];

                                    Texture2D image;
                                    Vector4 scale;
                                    PortraitDirector.DecodePortraitData(agentPortraitData, out image, out scale);

                                    Texture2D overlay = SurvivorManagerUserInterfaceObject.GetOverlayTextureByName(agentOverlay);
                                    polaroidsData.Add(new DiaryImageCamera.MultiPolaroidData
                                    {
                                        BaseImage = image,
                                        Overlay = overlay,
                                        Saturation = DiaryImageCamera.Saturation.Dead,
                                        ScaleOffset = scale,
                                        Text = agentName
                                    });
                                }

                                sprite = DiaryImageCamera.GenerateMultiplePolaroids(polaroidsData);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, imageTag);
                            }
                            else
                            {
                                Entry entryRef;
                                entryRef = Hashing.FindLastHashableOfType<Entry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                List<AgentWorldData> deadAgentsInEntry = null;
                                if (entryRef.Cinematic != null &&
                                    entryRef.Cinematic.Deaths.Count > 0)
                                {
                                    // Deaths come from the entry's cinematic when it has any;
                                    // otherwise only an injury-update entry supplies agents,
                                    // filtered to those now dead.
                                    deadAgentsInEntry = entryRef.Cinematic.Deaths.Select(x => x.Agent).ToList(true);
                                }
                                else
                                {
                                    // If no cinematic, this is most like because the deaths were multiple injury updates
                                    // which are grouped together post-arrival
                                    InjuryUpdateEntry injuryUpdateRef = entryRef as InjuryUpdateEntry;
                                    if (injuryUpdateRef != null)
                                    {
                                        deadAgentsInEntry = injuryUpdateRef.Updates.Select(x => x.Agent).Where(x => x.Status.IsDead).ToList(true);
                                    }
                                }

                                // No dead agents means no sprite, which ends in the exception
                                // after the switch.
                                if (deadAgentsInEntry == null || deadAgentsInEntry.Count == 0) { break; }
                                List<DiaryImageCamera.MultiPolaroidData> polaroidsData = new List<DiaryImageCamera.MultiPolaroidData>();
                                PortraitReconstructionData reconReferences = new PortraitReconstructionData();
                                foreach (AgentWorldData deadAgent in deadAgentsInEntry)
                                {
                                    Texture2D dummyPortrait;
                                    Vector4 dummyScale;
                                    PortraitDirector.GetPortraitForAgent(deadAgent, false, out dummyPortrait, out dummyScale);

                                    Texture2D overlayTexture = SurvivorManagerUserInterfaceObject.GetOverlayTextureForAgent(deadAgent, false);
                                    DiaryImageCamera.MultiPolaroidData dummyAgentData = new DiaryImageCamera.MultiPolaroidData
                                    {
                                        BaseImage = dummyPortrait,
                                        Overlay = overlayTexture,
                                        Saturation = DiaryImageCamera.Saturation.Dead,
                                        ScaleOffset = dummyScale,
                                        Text = deadAgent.Identity.FullName
                                    };


                                    // Add reconstruction methods
                                    reconReferences.AgentPortraitData.Add(deadAgent.Identity.PortraitFileName);
                                    reconReferences.AgentNames.Add(deadAgent.Identity.FullName);
                                    reconReferences.AgentOverlayName.Add(overlayTexture == null ? "" : overlayTexture.name);

                                    polaroidsData.Add(dummyAgentData);
                                }

                                sprite = DiaryImageCamera.GenerateMultiplePolaroids(polaroidsData);
                                SpriteMetaData.AddSpriteToDatabase(sprite, entryRef, imageTag, JSONFormatter.Serialise(reconReferences, true));
                            }

                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Full;
                            break;

                        case ImageTags.DilemmaDocument:
                            if(reconstructReferenceAvailable)
                            {
                                Texture2D textureRef;
                                Vector4 transform;
                                // The reconstruction string is the event's photo file name, stored
                                // by the fresh branch below, so the rebuild needs no live event.
                                PortraitDirector.GetPortraitForEvent(reconData, out textureRef, out transform);
                                sprite = DiaryImageCamera.GenerateDilemmaScrap(textureRef);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, imageTag);
                            }
                            else
                            {
                                PostEventEntry dilemmaRef = Hashing.FindLastHashableOfType<PostEventEntry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                if (dilemmaRef != null)
                                {
                                    Texture2D textureRef;
                                    Vector4 transform;
                                    PortraitDirector.GetPortraitForEvent(dilemmaRef.AssociatedEvent, out textureRef, out transform);
                                    sprite = DiaryImageCamera.GenerateDilemmaScrap(textureRef);
                                    SpriteMetaData.AddSpriteToDatabase(sprite, dilemmaRef, imageTag, dilemmaRef.AssociatedEvent.PhotoFilename);
                                }
                            }

                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Full;
                            break;

                        case ImageTags.ItemImage:

                            if (reconstructReferenceAvailable)
                            {
                                Texture2D textureRef;
                                Vector4 transform;
                                // When no item portrait matches the name, a custom image is loaded
                                // by the same name instead.
                                if (!PortraitDirector.GetPortraitForItem(reconData, out textureRef, out transform))
                                {
                                    textureRef = ItemEditor.TryLoadCustomImage(reconData);
                                }

                                sprite = DiaryImageCamera.GenerateSketch(textureRef);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, imageTag);
                            }
                            else
                            {
                                SearchEntry searchRef = Hashing.FindLastHashableOfType<SearchEntry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                if (searchRef != null)
                                {
                                    Texture2D textureRef;
                                    Vector4 transform;
                                    if(!PortraitDirector.GetPortraitForItem(searchRef.PhotoFilename, out textureRef, out transform))
                                    {
                                        textureRef = ItemEditor.TryLoadCustomImage(searchRef.PhotoFilename);
                                    }

                                    sprite = DiaryImageCamera.GenerateSketch(textureRef);
                                    // Stores the search entry's photo file name as reconstruction
                                    // data, used by the rebuild branch above.
                                    SpriteMetaData.AddSpriteToDatabase(sprite, searchRef, imageTag, searchRef.PhotoFilename);
                                }
                            }

                            imageLayoutMode = LayoutModes.ImageOnly;
                            localLayoutSize = ImageLayoutSizes.Full;
                            break;

                        case ImageTags.GenericImage:
                            if(reconstructReferenceAvailable)
                            {
                                Texture2D sillyFacePortrait;
                                Vector4 sillyPortaitTransform;
                                // The reconstruction string is the generic image name derived from
                                // the entry's type; the polaroid has an empty caption.
                                PortraitDirector.GetPortrait(reconData, out sillyFacePortrait, out sillyPortaitTransform);
                                sprite = DiaryImageCamera.GeneratePolaroid(sillyFacePortrait, sillyPortaitTransform, string.Empty);
                                SpriteMetaData.ReplaceSpriteInDatabase(sprite, imageHash, ImageTags.GenericImage);
                            }
                            else
                            {
                                Entry entryRef = Hashing.FindLastHashableOfType<Entry>(DomainGameEntity.CurrentModel.Diary.Entries, imageHash);
                                if (entryRef != null)
                                {
                                    string genericImageName = ImageTags.EntryToGenericImageName(entryRef);
                                    if (!string.IsNullOrEmpty(genericImageName))
                                    {
                                        Texture2D sillyFacePortrait;
                                        Vector4 sillyPortaitTransform;
                                        PortraitDirector.GetPortrait(genericImageName, out sillyFacePortrait, out sillyPortaitTransform);
                                        sprite = DiaryImageCamera.GeneratePolaroid(sillyFacePortrait, sillyPortaitTransform, string.Empty);
                                        SpriteMetaData.AddSpriteToDatabase(sprite, entryRef, ImageTags.GenericImage, genericImageName);
                                    }
                                }
                            }
                            break;
                    }
                }

                // Unlike the forced layouts inside the switch, this also applies when the note's
                // sprite already existed in the database.
                if(imageTag == ImageTags.NoteDiscoveryPhoto)
                {
                    imageLayoutMode = LayoutModes.ImageOnly;
                    localLayoutSize = ImageLayoutSizes.ThreeQuarters;
                }

                // Reached whenever a branch could not find its referenced object or the tag
                // matched no case; the flag is cleared first so this object still reacts to later
                // sprite events.
                if(sprite == null)
                {
                    this.performingLayoutUpdate = false;
                    throw new Exception("Diary UI could not generate sprite. Tag was: " + imageTag);
                }

                this.imageMain.sprite = sprite;

                // Randomise layout if necessary
                if (imageLayoutMode == LayoutModes.TextOnly)
                {
                    // TextOnly with an image means either side may hold the text: a value of 0.5
                    // or more puts the text on the right.
                    this.layout = (Rng.Value >= 0.5f) ? LayoutModes.TextRightImageLeft : LayoutModes.TextLeftImageRight;
                }
                else
                {
                    this.layout = imageLayoutMode;
                }

                this.imageLayoutSize = localLayoutSize;
            }
            else
            {
                // With no image tag the passed mode and size are ignored and only text is shown.
                this.layout = LayoutModes.TextOnly;
            }

            // Visibility is set before measuring, because the union steps below count only active
            // content.
            this.underlineMain.gameObject.SetActiveChecked(underline);
            this.textMeshMain.gameObject.SetActiveChecked(this.layout != LayoutModes.ImageOnly);
            this.imageMain.gameObject.SetActiveChecked(this.layout != LayoutModes.TextOnly);

            GetComponent<CanvasGroup>().alpha = opacity;

            RectTransform textRT = this.textMeshMain.rectTransform;
            RectTransform imageRT = imageMain.rectTransform;

            // The block is set to page width before any text is measured.
            this.Transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);

            // Text is pinned at the top-left, so its anchored position of zero is the block's
            // top-left corner.
            textRT.anchorMin = new Vector2(0.0f, 1.0f);
            textRT.anchorMax = new Vector2(0.0f, 1.0f);
            textRT.pivot = new Vector2(0.0f, 1.0f);
            textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);

            // Clear any wrapping rectangle before for correct calculation
            this.textMeshMain.ClearWrappingRectangle();
            this.textMeshMain.OverflowMode = TextOverflowModes.Overflow;
            // Forces the mesh to rebuild now, so bounds give the height of the full-width,
            // unwrapped text.
            this.textMeshMain.ForceMeshUpdate(false);
            textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.textMeshMain.bounds.size.y);
            textRT.anchoredPosition = Vector2.zero;

            // A first height from the union of active rects; TextOnlyBounds is taken from it
            // before the image layout below changes the rects.
            using (var query = this.allContentTransforms.ToQuery().WhereSelect(x => x.gameObject.activeSelf, x => x.rect))
            {
                Rect rectUnion = query.UnionOf();
                this.Transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectUnion.height);
            }

            this.TextOnlyBounds = this.Bounds;
            switch (this.layout)
            {
                case LayoutModes.TextOnly:
                    // We're good so far, nothing to do here
                    break;
                case LayoutModes.ImageOnly:

                    // A centred image on its own; the slot size comes from the layout size.
                    imageRT.anchorMin = new Vector2(0.5f, 0.5f);
                    imageRT.anchorMax = new Vector2(0.5f, 0.5f);
                    imageRT.pivot = new Vector2(0.5f, 0.5f);
                    imageRT.anchoredPosition = Vector2.zero;

                    Vector2 imageSize = DiaryWorldControl.GetImageSizeForLayout(this.imageLayoutSize);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageSize.x);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize.y);

                    // The height is then cut to the rendered height, so the block is no taller
                    // than the drawn image.
                    Rect actualSizeOfImage = imageMain.GetRenderedSize();
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, actualSizeOfImage.height);
                    imageRT.anchoredPosition = Vector2.zero;

                    break;
                case LayoutModes.TextLeftImageRight:
                    imageRT.anchorMin = new Vector2(0.0f, 1.0f);
                    imageRT.anchorMax = new Vector2(0.0f, 1.0f);
                    imageRT.pivot = new Vector2(0.0f, 1.0f);
                    Vector2 imageSize1 = DiaryWorldControl.GetImageSizeForLayout(this.imageLayoutSize);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageSize1.x);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize1.y);

                    // The height is only reduced, never enlarged, when the rendered image is
                    // shorter than its slot.
                    Rect actualSizeOfImage1 = imageMain.GetRenderedSize();
                    if (actualSizeOfImage1.height < imageSize1.y)
                    {
                        imageSize1.y = actualSizeOfImage1.height;
                        imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize1.y);
                    }

                    // Right-aligned: with pageWidth 1.0 and an image 0.5 wide, the image starts at
                    // x = 0.5.
                    imageRT.anchoredPosition = new Vector2(pageWidth - imageSize1.x, 0.0f);

                    textRT.anchorMin = new Vector2(0.0f, 1.0f);
                    textRT.anchorMax = new Vector2(0.0f, 1.0f);
                    textRT.pivot = new Vector2(0.0f, 1.0f);
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize1.y);

                    // The rectangle the text must avoid. With pageWidth 1.0 and an image of 0.5 by
                    // 0.4, it starts at x = 1.0 - 0.5 - 0.01 = 0.49 and y = 0.005, is 0.5 wide and
                    // -0.405 high.
                    Rect textWrappingBounds1 = new Rect(pageWidth - imageSize1.x - imagePadding * 2.0f, marginPadding, imageSize1.x, -(imageSize1.y + marginPadding));
                    this.textMeshMain.SetWrappingRectangle(textWrappingBounds1, true);
                    this.textMeshMain.OverflowMode = TextOverflowModes.Overflow;
                    this.textMeshMain.ForceMeshUpdate(false);
                    // After wrapping, the text's real height replaces the height of the image slot
                    // set above.
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.textMeshMain.bounds.size.y);
                    textRT.anchoredPosition = Vector2.zero;
                    break;
                case LayoutModes.TextRightImageLeft:
                    imageRT.anchorMin = new Vector2(0.0f, 1.0f);
                    imageRT.anchorMax = new Vector2(0.0f, 1.0f);
                    imageRT.pivot = new Vector2(0.0f, 1.0f);
                    Vector2 imageSize2 = DiaryWorldControl.GetImageSizeForLayout(this.imageLayoutSize);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageSize2.x);
                    imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize2.y);

                    Rect actualSizeOfImage2 = imageMain.GetRenderedSize();
                    if (actualSizeOfImage2.height < imageSize2.y)
                    {
                        imageSize2.y = actualSizeOfImage2.height;
                        imageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize2.y);
                    }
                    // The image sits at the top-left corner, and the text wraps around it.
                    imageRT.anchoredPosition = Vector2.zero;

                    textRT.anchorMin = new Vector2(0.0f, 1.0f);
                    textRT.anchorMax = new Vector2(0.0f, 1.0f);
                    textRT.pivot = new Vector2(0.0f, 1.0f);
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize2.y);

                    // With an image of 0.5 by 0.4: x = 0, width 0.5 + 0.005 - 0.005 = 0.5, height
                    // -0.405, so the text clears the image on its right.
                    Rect textWrappingBounds2 = new Rect(0.0f, marginPadding, imageSize2.x + imagePadding - marginPadding, -(imageSize2.y + marginPadding));
                    this.textMeshMain.SetWrappingRectangle(textWrappingBounds2, false);
                    this.textMeshMain.OverflowMode = TextOverflowModes.Overflow;
                    this.textMeshMain.ForceMeshUpdate(false);
                    textRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.textMeshMain.bounds.size.y);
                    textRT.anchoredPosition = Vector2.zero;
                    break;
            }

            if (this.imageMain.gameObject.activeSelf)
            {
                // The pivot is centred while the rotation is assigned; side-by-side layouts then
                // go back to the top-left pivot their positions were computed for.
                imageRT.pivot = new Vector2(0.5f, 0.5f);
                if (!useImageRotation)
                {
                    // Without a stored rotation, the image gets a random tilt between -2.5 and 2.5
                    // degrees about z.
                    this.imageMain.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Rng.Range(-2.5f, 2.5f));
                }
                else
                {
                    this.imageMain.transform.localEulerAngles = imageRotation;
                }

                if (this.layout != LayoutModes.ImageOnly)
                {
                    imageRT.pivot = new Vector2(0.0f, 1.0f);
                }
            }

            // The final height covers the laid-out content plus the caller's bottom margin.
            using (var query = this.allContentTransforms.ToQuery().WhereSelect(x => x.gameObject.activeSelf, x => x.rect))
            {
                Rect rectUnion = query.UnionOf();
                this.Transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectUnion.height + bottomMargin);
            }

            if(this.underlineMain.gameObject.activeSelf)
            {
                RectTransform underlineRT = underlineMain.rectTransform;
                // Placed just below the top edge of the text rect and stretched to page width.
                underlineRT.anchoredPosition = new Vector2(textRT.anchoredPosition.x, textRT.rect.yMax - 0.018f);
                underlineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);
            }

            if (locationHash > 0)
            {
                // The location is looked up when the text is clicked, not now, so the delegate
                // holds only the hash.
                Action referenceAction = delegate
                {
                    DiaryWorldControl.JumpToLocationFromDiary(Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, locationHash));
                };
                // Runs after text layout because SetTextClickAction sizes the click area from the
                // text's final bounds.
                this.SetTextClickAction(referenceAction);
            }
            else
            {
                // A zero hash removes any earlier click action and stops the block from receiving
                // raycasts.
                this.SetTextClickAction(null);
            }

            this.performingLayoutUpdate = false;
        }

        /// <summary>
        /// Swaps in the entity's text and resets the layout to TextOnly without touching the image;
        /// UpdateLayout must run again to re-measure.
        /// </summary>
        private void UpdateContent()
        {
            this.textMeshMain.text = Entity.Text;
            this.layout = LayoutModes.TextOnly;
        }

        public bool IsDiaryEntryPresenting
        {
            get
            {
                // True while a fade-in is running; the tween's completion callback resets it.
                return this.fadeInTween != null;
            }
        }

        public void FadeIn(float delay=0.0f)
        {
            // Stops any running fade first, so repeated calls restart from zero alpha instead of
            // stacking sequences.
            TweenUtilities.NullTween(ref this.fadeInTween);

            var cGroup = GetComponent<CanvasGroup>();
            cGroup.alpha = 0.0f;

            this.fadeInTween = DOTween.Sequence();
            this.fadeInTween.AppendInterval(delay);
            // The delay runs first, then alpha goes from 0 to 1 over one second with sine
            // ease-out.
            this.fadeInTween.Append(cGroup.DOFade(1.0f, 1.0f));
            this.fadeInTween.SetEase(Ease.OutSine);
            this.fadeInTween.OnComplete(delegate
            {
                this.fadeInTween = null;
            });
        }

        /// <summary>
        /// A null action disables the click area and makes the whole block stop blocking raycasts.
        /// Otherwise the handler is shown, invisible until hovered, and sized and placed to match
        /// the text's current bounds.
        /// </summary>
        public void SetTextClickAction(Action action)
        {
            this.textClickCallback = action;
            if (action == null)
            {
                inputHandlerMain.gameObject.Deactivate();
                CanvasGroup cGroup = GetComponent<CanvasGroup>();
                cGroup.blocksRaycasts = false;
                cGroup.interactable = false;
                return;
            }

            inputHandlerMain.gameObject.Activate();

            var button = inputHandlerMain.GetComponent<UIButton>();
            button.BaseOpacity = 0.0f;
            button.HoverOpacity = 0.5f;
            CanvasGroup cg = GetComponent<CanvasGroup>();
            cg.blocksRaycasts = true;
            cg.interactable = true;
            inputHandlerMain.rectTransform.SetSizeWithCurrentAnchors(textMeshMain.bounds.size);
            inputHandlerMain.rectTransform.anchoredPosition = textMeshMain.rectTransform.anchoredPosition;
        }

        public void OnTextClicked(PointerEventData eventData)
        {
            // Clicks arriving with no callback set do nothing.
            if (this.textClickCallback != null)
            {
                this.textClickCallback();
            }
        }

        /// <summary>
        /// Paired with OnGameEntityRecycle, which removes the same two listeners, so a pooled
        /// object does not react to events while unused.
        /// </summary>
        private void OnGameEntityReuse()
        {
            this.Entity.OnDiaryEntryContentsChanged.AddListener(this.UpdateContent);
            SpriteMetaData.OnSpriteMetaDataAdded.AddListener(OnSpriteAdded);
        }

        /// <summary>
        /// Unsubscribes and resets visible state for pooling. The sprite reference is only dropped
        /// here; the database still owns it and destroys it.
        /// </summary>
        private void OnGameEntityRecycle()
        {
            this.Entity.OnDiaryEntryContentsChanged.RemoveListener(this.UpdateContent);
            SpriteMetaData.OnSpriteMetaDataAdded.RemoveListener(OnSpriteAdded);

            this.performingLayoutUpdate = false;
            this.textMeshMain.text = "";
            this.imageMain.sprite = null;
            this.SetTextClickAction(null);
            this.TextOnlyBounds = new Rect();
            TweenUtilities.NullTween(ref fadeInTween);
        }
    }
}
