/*
 * Represents a zip archive of game data made of databases, textures and sounds, and keeps a static
 * registry of loaded archives keyed by file name without extension. Load scans the archive once:
 * database entries are parsed immediately, while image and audio entries become
 * DynamicTextureAsset and DynamicAudioAsset wrappers that read their bytes back through
 * GetRawAssetDataFromModule on first use. Writable modules add assets by saving them to memory,
 * writing those bytes into the archive, and registering them under the name without the extension.
 * The nested Core class holds the read-only game module built from Unity resources and the
 * writable custom core module. Module.Dispose notifies Core through a static callback that Core's
 * static constructor installs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Dalrolin.Collections.Generic;
using Dalrolin.Data;
using Dalrolin.IO;
using Dalrolin.Unity;
using Dalrolin.Unity.IO;
using UnityEngine;

namespace ZafehouseDiaries.Data
{
    public class Module : IDisposable
    {
        #region Fields

        /// <summary>
        /// Extension that LoadAll matches when scanning the custom modules folder.
        /// </summary>
        public const string ModuleFilenameExtension = @"DalrolinModule";

        /// <summary>
        /// Set by Core's static constructor. Dispose invokes it so that a disposed module is
        /// cleared from Core's module slots.
        /// </summary>
        private static Action<Module> checkAndUnloadCoreModule;

        private static ReadOnlyDictionary<string, Module> readOnlyActiveModules;

        /// <summary>
        /// Registry of loaded modules keyed by ModuleName with ordinal, case-sensitive comparison.
        /// Load and LoadCoreGameModule add to it, and Dispose removes from it.
        /// </summary>
        private static Dictionary<string, Module> activeModules = new Dictionary<string, Module>(StringComparer.Ordinal);

        public readonly string PathToBackingModule;

        /// <summary>
        /// True only for the core game module built from resources. It makes UpdateModuleFile and
        /// both AddAssetToModule overloads throw.
        /// </summary>
        public readonly bool IsReadOnly;

        private ReadOnlyDictionary<string, Database> readOnlyDatabases;

        private ReadOnlyDictionary<string, DynamicTextureAsset> readOnlyTextures;

        private ReadOnlyDictionary<string, DynamicAudioAsset> readOnlySounds;

        /// <summary>
        /// Keys are entry names without extension, e.g. the archive entry "Custom.Base.db" is
        /// stored under "Custom.Base".
        /// </summary>
        private Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.Ordinal);

        private Dictionary<string, DynamicTextureAsset> textures = new Dictionary<string, DynamicTextureAsset>(StringComparer.Ordinal);

        private Dictionary<string, DynamicAudioAsset> sounds = new Dictionary<string, DynamicAudioAsset>(StringComparer.Ordinal);

        #endregion

        #region Properties

        public static ReadOnlyDictionary<string, Module> ActiveModules
        {
            get
            {
                if (readOnlyActiveModules == null)
                {
                    // Created once over the live dictionary, so modules loaded or disposed later
                    // still show through this view.
                    readOnlyActiveModules = new ReadOnlyDictionary<string, Module>(activeModules);
                }

                return readOnlyActiveModules;
            }
        }

        public string ModuleName { get; private set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// All returns true for an empty sequence, so a module with no databases counts as a
        /// campaign.
        /// </summary>
        public bool IsCampaign { get { return Databases.Values.All(x => x.DatabaseSummary.PackData.HasScenarioData); } }

        /// <summary>
        /// Compares each database's summary with the core module's "Game.Data" database.
        /// ReferencePackDb is null while the core module is not loaded.
        /// </summary>
        public bool ValidPacks { get { return Databases.Values.All(x => x.DatabaseSummary.MatchesStructure(Core.ReferencePackDb)); } }

        public bool IsEmpty
        {
            get
            {
                if (databases.Count > 0)
                {
                    return false;
                }

                if (textures.Count > 0)
                {
                    return false;
                }

                if (sounds.Count > 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Folder under Game.CustomDataPath that LoadAll scans and where LoadCoreCustomModule keeps
        /// the custom core archive.
        /// </summary>
        public static string CustomModulePath { get { return Path.Combine(Game.CustomDataPath, "Modules"); } }

        #endregion

        #region Constructors

        static Module()
        {
            // Disposes every registered module when the application exits.
            Events.OnApplicationExit += Module.UnloadAllModules;

            ZipStrings.CodePage = 0;
        }

        private Module(bool readOnly, string backingModule)
        {
            PathToBackingModule = backingModule;

            IsReadOnly = readOnly;
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// Opens the archive afresh on every call and reads the whole entry into memory, using the
        /// entry's recorded uncompressed size. An entry missing from the archive yields an empty
        /// array rather than an exception.
        /// </summary>
        public byte[] GetRawAssetDataFromModule(string pathInModule)
        {
            if (Disposed)
            {
                throw new InvalidOperationException("Module has been disposed.");
            }

            using (ZipFile module = new ZipFile(PathToBackingModule))
            {
                ZipEntry entry = module.GetEntry(pathInModule);
                if (entry != null)
                {
                    using (Stream entryStream = module.GetInputStream(entry))
                    {
                        return entryStream.ToByteArray((int)entry.Size);
                    }
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// Writes each in-memory database back to its archive entry. Because the stored instance is
        /// passed as its own replacement, AddAssetToModule keeps the dictionary entry and only
        /// rewrites the zip data. ToArray takes a snapshot, so the dictionary is not enumerated
        /// while that call runs.
        /// </summary>
        public void UpdateModuleFile()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This module is read-only! Assets cannot be updated.");
            }

            foreach (KeyValuePair<string, Database> db in databases.ToArray())
            {
                AddAssetToModule(db.Key, db.Value, true);
            }
        }

        /// <summary>
        /// Opens the archive in update mode for a single addition, and StreamDataSource gives
        /// SharpZipLib its own copy of the bytes. Rewinding the caller's stream afterwards lets the
        /// caller parse the same bytes again from the start.
        /// </summary>
        private void AddAssetToModuleInternal(string filename, MemoryStream stream)
        {
            using (ZipFile module = new ZipFile(PathToBackingModule))
            {
                module.BeginUpdate();
                module.Add(new StreamDataSource(stream), filename, CompressionMethod.Deflated);
                module.CommitUpdate();
            }

            stream.Position = 0;
        }

        /// <summary>
        /// The outcome depends on what is already stored under name. If nothing is stored, the
        /// database is added. If the same instance is stored and update is true, only the archive
        /// entry is rewritten. If a different instance is stored and update is true, the old one is
        /// disposed and a database reopened from the saved bytes is registered. Any stored entry
        /// with update false throws.
        /// </summary>
        public void AddAssetToModule(string name, Database db, bool update)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This module is read-only! Assets cannot be added.");
            }

            if (Disposed)
            {
                throw new InvalidOperationException("Module has been disposed.");
            }

            Database existing;
            if (databases.TryGetValue(name, out existing))
            {
                if (update == false)
                {
                    throw new InvalidOperationException("Asset already exists and update parameter was false.");
                }
            }

            if (existing != null && existing != db)
            {
                if (update == true)
                {
                    databases.Remove(name);
                    existing.Dispose();
                    existing = null;
                }
                else
                {
                    throw new InvalidOperationException("Asset already exists, but is different to supplied asset, and update parameter was false.");
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                db.Save(stream, false);

                // The dictionary key keeps the name as given, while the archive entry gains ".db"
                // unless the name already ends with it in any letter case. For example,
                // "Custom.Base" becomes the entry "Custom.Base.db" under the key "Custom.Base".
                string dbName = name;
                if (name.ToLower().EndsWith(@".db") == false)
                {
                    name += @".db";
                }

                AddAssetToModuleInternal(name, stream);

                // Only a new or replacing database is reopened from the saved stream, whose
                // position AddAssetToModuleInternal has reset to zero.
                if (existing == null)
                {
                    databases.Add(dbName, Database.Open(stream, name));
                }
            }
        }

        /// <summary>
        /// Encodes the texture through TextureSaver and stores it as a ".png" entry. When overwrite
        /// is true, any existing wrapper under the name is disposed and replaced. The new wrapper
        /// is keyed and named by the name as passed but points at the entry path, so its pixels are
        /// loaded back from the archive on first use.
        /// </summary>
        public void AddAssetToModule(string name, Texture2D texture, bool overwrite)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This module is read-only! Assets cannot be added.");
            }

            if (Disposed)
            {
                throw new InvalidOperationException("Module has been disposed.");
            }

            DynamicTextureAsset existing;
            if (textures.TryGetValue(name, out existing))
            {
                if (overwrite == true)
                {
                    textures.Remove(name);
                    existing.Dispose();
                    existing = null;
                }
                else
                {
                    throw new InvalidOperationException("Asset already exists and overwrite parameter was false.");
                }
            }

            using (MemoryStream stream = new MemoryStream(TextureSaver.Save(texture, true)))
            {
                string textureName = name;
                if (name.ToLower().EndsWith(@".png") == false)
                {
                    name += @".png";
                }

                AddAssetToModuleInternal(name, stream);

                DynamicTextureAsset dynamicAsset = new DynamicTextureAsset();
                dynamicAsset.Configure(this, name, textureName);
                textures.Add(textureName, dynamicAsset);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Like the other read-only views, it is created on first access and reflects later
        /// additions and removals.
        /// </summary>
        public ReadOnlyDictionary<string, Database> Databases
        {
            get
            {
                if (readOnlyDatabases == null)
                {
                    readOnlyDatabases = new ReadOnlyDictionary<string, Database>(databases);
                }

                return readOnlyDatabases;
            }
        }

        public ReadOnlyDictionary<string, DynamicTextureAsset> Textures
        {
            get
            {
                if (readOnlyTextures == null)
                {
                    readOnlyTextures = new ReadOnlyDictionary<string, DynamicTextureAsset>(textures);
                }

                return readOnlyTextures;
            }
        }

        public ReadOnlyDictionary<string, DynamicAudioAsset> Sounds
        {
            get
            {
                if (readOnlySounds == null)
                {
                    readOnlySounds = new ReadOnlyDictionary<string, DynamicAudioAsset>(sounds);
                }

                return readOnlySounds;
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Supplies SharpZipLib with the data to add. The constructor copies the whole source
        /// stream into a new MemoryStream and leaves both streams at position zero, so the archive
        /// reads its own copy and the caller's stream is left rewound.
        /// </summary>
        private class StreamDataSource : IStaticDataSource
        {
            private Stream backingStream;

            public StreamDataSource(Stream stream)
            {
                backingStream = new MemoryStream(((int)stream.Length));
                stream.Position = 0;

                stream.CopyTo(backingStream);

                stream.Position = 0;
                backingStream.Position = 0;
            }

            #region IStaticDataSource Members

            public Stream GetSource()
            {
                return backingStream;
            }

            #endregion
        }

        /// <summary>
        /// Chooses what Create does when the file already exists: delete it and start empty, or
        /// return the result of Load.
        /// </summary>
        public enum ModuleCreateOptions
        {
            OverwriteIfExists,

            OpenIfExists
        }

        /// <summary>
        /// Writes an archive with no entries, so later ZipFile opens and updates find a valid file.
        /// FileMode.Create truncates any file already at the path.
        /// </summary>
        private static void CreateEmptyZipFile(string path)
        {
            using (FileStream f = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                using (ZipOutputStream s = new ZipOutputStream(f))
                {
                    s.SetLevel(-1);
                }
        }

        /// <summary>
        /// The module name comes from the file name without its extension, so
        /// "Modules/Custom.Core.DalrolinModule" yields "Custom.Core". A newly created module is
        /// returned without being added to activeModules; only Load registers modules.
        /// </summary>
        public static Module Create(string modulePath, ModuleCreateOptions options = ModuleCreateOptions.OpenIfExists)
        {
            string moduleName = Path.GetFileNameWithoutExtension(modulePath);

            Module module;
            if (File.Exists(modulePath))
            {
                switch (options)
                {
                    case ModuleCreateOptions.OverwriteIfExists:
                        // A loaded module of the same name is disposed first, which removes it
                        // from the registry, before its file is deleted.
                        if (ActiveModules.TryGetValue(moduleName, out module))
                        {
                            module.Dispose();
                            module = null;
                        }

                        File.Delete(modulePath);
                        break;
                    case ModuleCreateOptions.OpenIfExists:
                        return Module.Load(modulePath);
                    default:
                        throw new InvalidOperationException("Module '" + modulePath + "' already exists! Was not told to delete or open in this case.");
                }
            }

            module = new Module(false, modulePath);
            module.ModuleName = moduleName;

            CreateEmptyZipFile(modulePath);

            return module;
        }

        /// <summary>
        /// Returns the registered module when one with the same name is loaded, without checking
        /// that it came from the same path. Otherwise it reads the archive's directory once and
        /// sorts entries by lower-cased extension, ignoring other extensions. Any failure,
        /// including two entries that share a name without extension, is logged and gives null, and
        /// the module is then not registered.
        /// </summary>
        public static Module Load(string modulePath)
        {
            if (File.Exists(modulePath) == false)
            {
                throw new FileNotFoundException(@"Module does not exist at the specified path: " + modulePath);
            }

            string moduleName = Path.GetFileNameWithoutExtension(modulePath);

            Module module;
            if (ActiveModules.TryGetValue(moduleName, out module))
            {
                return module;
            }

            try
            {
                module = new Module(false, modulePath);
                module.ModuleName = moduleName;

                using (ZipFile file = new ZipFile(modulePath))
                {
                    foreach (ZipEntry f in file)
                    {
                        if (f.IsDirectory)
                        {
                            continue;
                        }

                        // For the entry "gfx/Logo.PNG", ext is ".png" and name is "Logo". The
                        // folder part is dropped from the key but kept in f.Name, which is the
                        // path used to read the bytes later.
                        string ext = Path.GetExtension(f.Name).ToLower();
                        string name = Path.GetFileNameWithoutExtension(f.Name);

                        switch (ext)
                        {
                            case ".db":
                            case ".pack":
                                {
                                    // Databases are parsed now while the archive is open. Image
                                    // and sound entries only record their path and load lazily.
                                    using (Stream inputStream = file.GetInputStream(f))
                                    {
                                        module.databases.Add(name, Database.Open(inputStream, f.Name));
                                    }
                                }
                                break;
                            case ".jpg":
                            case ".jpeg":
                            case ".png":
                                {
                                    DynamicTextureAsset asset = new DynamicTextureAsset();
                                    asset.Configure(module, f.Name, name);
                                    module.textures.Add(name, asset);
                                }
                                break;
                            case ".ogg":
                            case ".wav":
                                {
                                    DynamicAudioAsset asset = new DynamicAudioAsset();
                                    asset.Configure(module, f.Name, name);
                                    module.sounds.Add(name, asset);
                                }
                                break;
                        }
                    }
                }

                // Registered only after every entry has been read, so a failed load leaves nothing
                // in the registry.
                Module.activeModules.Add(module.ModuleName, module);
            }
            catch (Exception e)
            {
                e.LogAlways();
                return null;
            }

            return module;
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// Loads every file with the module extension in the custom modules folder. Names that are
        /// already loaded return the existing module, and failed loads are logged by Load.
        /// </summary>
        public static void LoadAll()
        {
            foreach (string path in Directory.GetFiles(CustomModulePath, "*." + ModuleFilenameExtension))
            {
                Module.Load(path);
            }
        }

        /// <summary>
        /// Snapshots the registry with ToArray because each Dispose removes its module from
        /// activeModules while the loop runs. The final Clear empties the registry even if an entry
        /// was left.
        /// </summary>
        public static void UnloadAllModules()
        {
            if (activeModules.Count == 0)
            {
                return;
            }

            foreach (Module module in (from x in Module.activeModules.Values
                                       select x).ToArray())
            {
                module.Dispose();
            }

            activeModules.Clear();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes every database and asset wrapper, unregisters the module by name, and then lets
        /// Core forget it if it is one of the core modules. A second call throws, and afterwards
        /// lazy asset loads through GetRawAssetDataFromModule throw as well.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                throw new InvalidOperationException("Module is already disposed.");
            }

            foreach (Database db in databases.Values)
            {
                db.Dispose();
            }

            databases.Clear();

            foreach (DynamicTextureAsset tex in textures.Values)
            {
                tex.Dispose();
            }

            textures.Clear();

            foreach (DynamicAudioAsset snd in sounds.Values)
            {
                snd.Dispose();
            }

            sounds.Clear();

            Module.activeModules.Remove(ModuleName);

            Module.checkAndUnloadCoreModule(this);
            Disposed = true;
        }

        #endregion

        #region Core module

        /// <summary>
        /// Holds the two special modules: the read-only game core built from Unity resources, and
        /// the writable custom core stored in the custom modules folder. Its static constructor
        /// installs the callback that Module.Dispose uses to clear either slot.
        /// </summary>
        public static class Core
        {
            #region Constructors

            static Core()
            {
                Module.checkAndUnloadCoreModule = (module) =>
                {
                    if (module == null)
                    {
                        return;
                    }

                    if (module == GameCoreModule)
                    {
                        GameCoreModule = null;
                    }

                    if (module == CustomCoreModule)
                    {
                        CustomCoreModule = null;
                    }
                };
            }

            #endregion

            #region Properties

            public static bool IsCoreModuleLoaded { get { return GameCoreModule != null; } }

            public static Module GameCoreModule { get; private set; }

            public static bool IsCoreCustomModuleLoaded { get { return CustomCoreModule != null; } }

            public static Module CustomCoreModule { get; private set; }

            /// <summary>
            /// The database named exactly "Game.Data" in the game core module, which ValidPacks
            /// uses as the reference structure. It is null when the core module is absent or has no
            /// such database.
            /// </summary>
            public static Database ReferencePackDb
            {
                get
                {
                    if (IsCoreModuleLoaded == false)
                    {
                        return null;
                    }

                    Database referencePack;
                    GameCoreModule.Databases.TryGetValue("Game.Data", out referencePack);
                    return referencePack;
                }
            }

            #endregion

            #region Additional methods

            /// <summary>
            /// Builds the core module in memory with an empty backing path. Every TextAsset under
            /// the Resources "Data" folder is loaded, and those whose names start with "Game.Data"
            /// are opened as databases keyed by asset name. The module is registered as "Core".
            /// Errors are logged and reported by returning false.
            /// </summary>
            public static bool LoadCoreGameModule()
            {
                if (IsCoreModuleLoaded)
                {
                    throw new InvalidOperationException("Base module is already loaded!");
                }

                try
                {
                    GameCoreModule = new Module(true, "");
                    GameCoreModule.ModuleName = "Core";

                    TextAsset[] assets = Resources.LoadAll<TextAsset>("Data");
                    using (var query = Dalrolin.Linq.Enumerable.Where(assets, x => x.name.StartsWith("Game.Data")))
                    {
                        foreach (var asset in query)
                        {
                            GameCoreModule.databases.Add(asset.name, Database.Open(asset.bytes, asset.name));
                        }
                    }

                    // Every loaded TextAsset is released, not only the ones opened as databases.
                    foreach (var asset in assets)
                    {
                        Resources.UnloadAsset(asset);
                    }
                    assets = null;

                    Module.activeModules.Add(GameCoreModule.ModuleName, GameCoreModule);

                    Dalrolin.Unity.Debugging.Log(@"[MODULE] Core module of " + GameCoreModule.Databases.Count + " database(s) loaded successfully; REF pack: " + Core.ReferencePackDb.Source, Debugging.MessageTypes.Default);
                    return true;
                }
                catch (Exception e)
                {
                    e.LogAlways();
                    return false;
                }
            }

            /// <summary>
            /// Opens Custom.Core.DalrolinModule under CustomModulePath, or recreates it when
            /// overwrite is true, creating the folder if needed. An empty module is seeded with the
            /// Custom.Base database from Resources, stored as the entry "Custom.Base.db". On
            /// failure, any partly set-up module is disposed and the error logged before returning
            /// false.
            /// </summary>
            public static bool LoadCoreCustomModule(bool overwrite)
            {
                if (IsCoreCustomModuleLoaded)
                {
                    throw new InvalidOperationException("Core custom module is already loaded!");
                }

                try
                {
                    string modulePath = Module.CustomModulePath;
                    if (Directory.Exists(modulePath) == false)
                    {
                        Directory.CreateDirectory(modulePath);
                    }

                    modulePath = Path.Combine(modulePath, "Custom.Core.DalrolinModule");
                    CustomCoreModule = Module.Create(modulePath, overwrite == true ? ModuleCreateOptions.OverwriteIfExists : ModuleCreateOptions.OpenIfExists);

                    if (CustomCoreModule.IsEmpty == true)
                    {
                        TextAsset customBaseDbAsset = (TextAsset)Resources.Load("Data/Custom.Base");
                        using (Database customBaseDb = Database.Open(customBaseDbAsset.bytes, String.Empty))
                        {
                            CustomCoreModule.AddAssetToModule("Custom.Base", customBaseDb, true);
                        }

                        Resources.UnloadAsset(customBaseDbAsset);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    if (CustomCoreModule != null)
                    {
                        CustomCoreModule.Dispose();
                        CustomCoreModule = null;
                    }

                    e.LogAlways();
                    return false;
                }
            }

            /// <summary>
            /// Does nothing when no custom core module is loaded. Dispose also clears this slot
            /// through the Core callback, so the explicit null assignment repeats that.
            /// </summary>
            public static void UnloadCoreCustomModule()
            {
                if (IsCoreCustomModuleLoaded == false)
                {
                    return;
                }

                CustomCoreModule.Dispose();
                CustomCoreModule = null;
            }

            #endregion
        }

        #endregion
    }
}
