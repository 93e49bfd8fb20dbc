/*
 * Keeps save data in memory as one Hashtable per named file, keyed by save id, and writes each
 * table to its own binary file under the app's persistent data path. SaveManager_Main is the entry
 * point: its reads, writes and deletes first go through GetSaveTable or HasData, which load a file
 * from disk via SaveManager_Windows on first use and cache it in the shared static SaveFiles
 * dictionary. Changes stay in memory until SaveFilePlatformSpecific or SaveAllFiles serializes a
 * table back to disk. SaveManager_Windows does the file work with BinaryFormatter, limits what can
 * be read back through SaveTypeBinder, and raises PostLoad and PostSave after each load or save.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Collections;
using System.Collections.Generic;

public class SaveManager_Main : MonoBehaviour
{
    #region PRIVATE MEMBERS
    /// <summary>
    /// Cache of loaded files: the key is the file name without extension, the value maps save ids
    /// to stored objects. An entry, once added, is kept for the life of the process.
    /// </summary>
    private static Dictionary<string, Hashtable> SaveFiles = new Dictionary<string, Hashtable>();
    #endregion

    #region PUBLIC MEMBERS
    public const string kExtension = ".sav";
    public const string kDefaultDataFile = "savefile";

    /// <summary>
    /// Raised once per file written, so SaveAllFiles fires it once for each cached file.
    /// </summary>
    public static Action PostSave;
    public static Action PostLoad;
    #endregion

    #region PLATFORM SPECIFIC
    public static void LoadFilePlatformSpecific(string file = kDefaultDataFile)
    {
        SaveManager_Windows.LoadFile(file, ref SaveFiles);
    }

    public static void SaveFilePlatformSpecific(string file = kDefaultDataFile)
    {
        // Saving needs a cached table, so a file must have been read or written through this class
        // first; otherwise only an error is logged and nothing is written.
        if (!SaveFiles.ContainsKey(file))
        {
            Debug.LogErrorFormat("[SaveManager_Main::SaveFile] - ERROR: File {0} does not exist in SaveFiles!\nDid you forget to load this file or misspell your filename?", new object[] { file });
            return;
        }
        SaveManager_Windows.SaveFile(file, ref SaveFiles);
    }

    public static string GetDataPathPlatformSpecific()
    {
        return SaveManager_Windows.DataPath;
    }

    public static string GetFilePathPlatformSpecific(string saveFile = kDefaultDataFile)
    {
        // For the default file this gives persistentDataPath/_savedata/savefile.sav.
        return Path.Combine(GetDataPathPlatformSpecific(), (saveFile + kExtension));
    }
    #endregion

    #region SAVE/LOAD/MAIN FUNCTIONS
    public static bool HasData(string key, string file = kDefaultDataFile)
    {
        // Loading on a miss always leaves an entry for the file, either read from disk or a fresh
        // empty table, so the lookup below does not fail.
        if (!SaveFiles.ContainsKey(file))
        {
            LoadFilePlatformSpecific(file);
        }
        return (SaveFiles.ContainsKey(file) && SaveFiles[file].ContainsKey(key));
    }

    // ValueType or Array
    public static void SaveObject(string id, ValueType obj, string file = kDefaultDataFile)
    {
        SaveObjectToSaveFilesDictionary(id, obj, file);
    }
    public static void SaveObject(string id, ICollection list, string file = kDefaultDataFile)
    {
        SaveObjectToSaveFilesDictionary(id, list, file);
    }

    // Serializable
    public static void SaveObject(string id, ISerializable obj, string file = kDefaultDataFile)
    {
        SaveObjectToSaveFilesDictionary(id, obj, file);
    }

    // String
    public static void SaveObject(string id, string obj, string file = kDefaultDataFile)
    {
        SaveObjectToSaveFilesDictionary(id, obj, file);
    }

    // Hash specific option
    public static T LoadObject<T>(string id, string file = kDefaultDataFile)
    {
        Hashtable ht = GetSaveTable(file);

        if (ht.ContainsKey(id))
        {
            Type type = typeof(T);

            // IJson types go through IJsonExtensions.Convert on the stored value; any other T is a
            // direct cast, which throws if the stored object is not of that type.
            if (typeof(IJson).IsAssignableFrom(type))
            {
                return (T)IJsonExtensions.Convert(ht[id], type);
            }
            else
            {
                return (T)ht[id];
            }
        }


        // A missing id gives default(T), so a stored zero or null cannot be told apart from an
        // absent id here; LoadOrGetDefaultObject checks HasData first for that.
        return default(T);
    }

    public static T LoadOrGetDefaultObject<T>(string key, T defaultValue, string file = kDefaultDataFile)
    {
        if (HasData(key, file))
        {
            return LoadObject<T>(key, file);
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the cached table itself, so changes made to it show up in the next save without
    /// further calls.
    /// </summary>
    public static Hashtable GetSaveTable(string file)
    {
        if (!SaveFiles.ContainsKey(file))
        {
            LoadFilePlatformSpecific(file);
        }
        return SaveFiles[file];
    }
    #endregion

    #region DELETIONS
    public static void DeleteObjectAtSaveKey(string saveKeyID, string file = kDefaultDataFile)
    {
        Hashtable saveTable = GetSaveTable(file);

        saveTable.Remove(saveKeyID);
    }

    public static void DeleteSaveFile(string file = kDefaultDataFile)
    {
        // The cached table is emptied but its entry kept, so later reads see an empty file without
        // reloading from disk.
        if (SaveFiles.ContainsKey(file))
        {
            SaveFiles[file].Clear();
        }
        DeleteFilePlatformSpecific(file);
    }

    public void SaveAllFiles()
    {
        // Loops over a copy of the keys, so the dictionary may change during the loop without
        // breaking the iteration.
        var List = new List<string>(SaveFiles.Keys);
        for (int i = 0; i != List.Count; ++i)
        {
            SaveFilePlatformSpecific(List[i]);
        }
    }

    public static void DeleteAllFiles()
    {
        var List = new List<string>(SaveFiles.Keys);
        for (int i = 0; i != List.Count; ++i)
        {
            DeleteSaveFile(List[i]);
        }
    }

    public static void DeleteSlotData(int _saveSlotIndex, string file)
    {
        // Look for the slot_* stuff in hashtable
        string slotMatcher = string.Format("Slot_{0}_{1}", _saveSlotIndex, string.Empty);
        List<string> SaveKeysForSlot = new List<string>();
        Hashtable saveTable = GetSaveTable(file);

        // Keys are gathered first and removed afterwards because a Hashtable cannot be changed
        // while it is being enumerated.
        foreach (DictionaryEntry entry in saveTable)
        {
            string key = entry.Key.ToString();
            if (key.Contains(slotMatcher))
            {
                SaveKeysForSlot.Add(key);
            }
        }

        // Delete those save keys in the appropriate file
        for (int i = 0; i < SaveKeysForSlot.Count; ++i)
        {
            DeleteObjectAtSaveKey(SaveKeysForSlot[i], file);
        }
    }
    #endregion

    #region INTERNAL
    /// <summary>
    /// Overwrites the value if the id exists, otherwise adds it; the file is only changed in memory
    /// until it is saved.
    /// </summary>
    static void SaveObjectToSaveFilesDictionary(string saveKeyID, object obj, string file)
    {
        Hashtable saveTable = GetSaveTable(file);

        if (saveTable.ContainsKey(saveKeyID))
        {
            saveTable[saveKeyID] = obj;
        }
        else
        {
            saveTable.Add(saveKeyID, obj);
        }

        SaveFiles[file] = saveTable;
    }
    #endregion

    #region PLATFORM SPECFIC
    static void DeleteFilePlatformSpecific(string file)
    {
        SaveManager_Windows.DeleteFile(file);
    }
    #endregion
}

public class SaveManager_Windows : MonoBehaviour
{
    #region PUBLIC MEMBERS
    public static string DataPath
    {
        // Every save file lives in a _savedata folder under Unity's persistent data path.
        get { return Path.Combine(Application.persistentDataPath, "_savedata"); }
    }
    #endregion

    #region PUBLIC FUNCTIONS
    /// <summary>
    /// Fills SaveFiles for one file from disk, creating an empty file and table if none exists, and
    /// fires PostLoad on every path, including a corrupt read.
    /// </summary>
    public static void LoadFile(string file, ref Dictionary<string, Hashtable> SaveFiles)
    {
        Debug.LogFormat("[SaveManager_Windows::LoadFile] - Loading file: {0}.", file);

        string FilePath = SaveManager_Main.GetFilePathPlatformSpecific(file);

        // file exists
        if (File.Exists(FilePath))
        {
            Debug.LogFormat("[SaveManager_Windows::LoadFile] - Attemping to Load: {0}.", file);

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new SaveTypeBinder();
            // OpenOrCreate keeps an existing file as is; a zero-length file is treated as a new
            // save rather than deserialized.
            FileStream file_stream = File.Open(FilePath, FileMode.OpenOrCreate);

            // file exists but is empty, just makin' a new one son
            if (file_stream.Length == 0)
            {
                file_stream.Close();
                CreateNewFile(file, ref SaveFiles);
            }
            // otherwise try to load file
            else
            {
                try
                {
                    
                    Debug.LogFormat("[SaveManager_Windows::LoadFile] - Deserializing data: {0}.", file);
                    // The root object must be a Hashtable; any other root or a type refused by
                    // SaveTypeBinder throws and falls into the corrupt-save handling below.
                    Hashtable save_table = (Hashtable)bf.Deserialize(file_stream);

                    if (SaveFiles.ContainsKey(file))
                    {
                        SaveFiles[file] = save_table;
                    }
                    else
                    {
                        SaveFiles.Add(file, save_table);
                    }
                }
                catch (Exception e)
                {
                    // An unreadable save: tell the player and start from an empty one.
                    Debug.LogException(e);
                    // Indexer assignment is used here because an entry for this file may already
                    // exist.
                    SaveFiles[file] = new Hashtable();
                    LoadRequiredAssets.GetLoadedComponent<UI_CorruptSave>().Show();
                }
                finally
                {
                    file_stream.Close();
                }
            }
        }

        // file doesnt exists yet
        else
        {
            CreateNewFile(file, ref SaveFiles);
        }

         if(SaveManager_Main.PostLoad != null)
        {
            SaveManager_Main.PostLoad();
        }

        Debug.Log("[SaveManager_Windows::LoadFile] - Load Complete!");
    }

    /// <summary>
    /// The old file is deleted before the table is written to a new one at the same path.
    /// </summary>
    public static void SaveFile(string file, ref Dictionary<string, Hashtable> SaveFiles)
    {
        Debug.LogFormat("[SaveManager_Windows::SaveFile] - Saving file: {0}.", file);

        string SavePath = SaveManager_Main.GetFilePathPlatformSpecific(file);

        // Delete old file
        Debug.LogFormat("[SaveManager_Windows::SaveFile] - Deleting old file: {0}.", file);
        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
        }

        SaveFileToDisk(file, ref SaveFiles);

        if (SaveManager_Main.PostSave != null)
        {
            SaveManager_Main.PostSave();
        }

        Debug.Log("[SaveManager_Windows::SaveFile] - Save Complete!");
    }

    public static void DeleteFile(string file)
    {
        Debug.LogFormat("[SaveManager_Windows::DeleteFile] - Deleting file: {0}.", file);

        if (File.Exists(SaveManager_Main.GetFilePathPlatformSpecific(file)))
        {
            File.Delete(SaveManager_Main.GetFilePathPlatformSpecific(file));
        }

        Debug.Log("[SaveManager_Windows::SaveFile] - Delete Complete!");
    }
    #endregion

    #region PRIVATE FUNCTIONS
    private static void CreateNewFile(string file, ref Dictionary<string, Hashtable> SaveFiles)
    {
        Debug.LogFormat("[SaveManager_Windows::CreateNewFile] - Making new file: {0}.", file);

        string FilePath = SaveManager_Main.GetFilePathPlatformSpecific(file);

        // Add requires that the file has no cached entry yet; callers here reach this only when no
        // table was read for it.
        SaveFiles.Add(file, new Hashtable());

        // Directory and an empty file are created on disk so the next load finds the path; the
        // table itself stays empty until a save.
        if (!Directory.Exists(DataPath))
        {
            Directory.CreateDirectory(DataPath);
        }

        if (!File.Exists(FilePath))
        {
            FileStream file_Stream = File.Create(FilePath);
            file_Stream.Close();
        }

        Debug.Log("[SaveManager_Windows::CreateNewFile] - New File Created!");
    }
    
    private static void SaveFileToDisk(string file, ref Dictionary<string, Hashtable> SaveFiles)
    {
        Debug.LogFormat("[SaveManager_Windows::SaveFileToDisk] - Saving To Disk: {0}.", file);

        BinaryFormatter bf = new BinaryFormatter();
        // File.Create truncates or creates the file; the stream is closed in finally whether
        // serialization succeeds or throws.
        FileStream file_stream = File.Create(SaveManager_Main.GetFilePathPlatformSpecific(file));
        try
        {
            bf.Serialize(file_stream, SaveFiles[file]);
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            file_stream.Close();
        }

        Debug.Log("[SaveManager_Windows::SaveFileToDisk] - Disk operation complete!");
    }

    // Reads back only what the game saves: its own types, strings and numbers, and lists and tables of them.
    private class SaveTypeBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves each type named in the stream and throws for anything that does not pass
        /// IsSaveType, which aborts the whole load.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsSaveType(type))
            {
                throw new SerializationException("[SaveManager_Windows::LoadFile] - Not a save type: " + typeName);
            }
            return type;
        }

        private static bool IsSaveType(Type type)
        {
            // Generic types must have every type argument accepted as well, and then their open
            // definition is checked: List<string> passes because string and List<> do, while
            // Dictionary<string, int> fails because Dictionary<,> is neither listed nor in this
            // assembly.
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsSaveType(argument))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            // Accepts primitives, string, Hashtable, List<> and any type declared in the same
            // assembly as SaveManager_Main.
            return type.IsPrimitive || type == typeof(string) || type == typeof(Hashtable) || type == typeof(List<>)
                || type.Assembly == typeof(SaveManager_Main).Assembly;
        }
    }


    #endregion
}
