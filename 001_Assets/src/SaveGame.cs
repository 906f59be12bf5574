using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A saved game: the save components of the player's entities and of every UID'd object (what
/// their ILoadSave components hand over), the managers' saves and the player's totals, written as
/// XML into a slot file of the current user's folder. Loading runs in phases: reset the world,
/// give each manager its save back, then each component, then report completion. The static side
/// keeps the users and the save slots.
/// </summary>
public class SaveGame
{
    public const int CurrentSaveVersion = 3;

    /// <summary>
    /// The single save file from before user folders.
    /// </summary>
    public const int LegacySlot = -1;

    public const int SaveSlotCount = 10;
    public const int AutoSaveSlot = SaveSlotCount;

    public enum ResetPass
    {
        RESET = 0,
        CHARACTER_DESPAWN = 1,
        COUNT
    }

    // Load phases returned by RestoreFromSave; 0 means done.
    private const int PhaseReset = 0;
    private const int PhaseManagers = 1;
    private const int PhaseRestore = 2;
    private const int PhaseComplete = 3;
    private const int PhaseCount = 4;

    /// <summary>
    /// Raised for each reset pass with the pass and whether it is the last.
    /// </summary>
    public static event Action<int, bool> OnReset;
    public static event Action OnLoadComplete;
    public static event Action OnCurrentUserChanged;
    public static event Action AddDeleteUserEvent;

    private static UserData ms_CurrentUser;
    private static int ms_ActiveSlot = LegacySlot - 1;

    // Saved fields: the checksums hold agent deaths, facilities infiltrated and total play time.
    public int m_SaveVersion = CurrentSaveVersion;
    public int m_CheckSum1;
    public int m_CheckSum2;
    public float m_CheckSum3;
    public SaveUIDDictionary<SaveComponentsNoUID> m_Entities;

    // The managers' saves; null for a manager that the scene doesn't hold.
    public ProgressionManager.SaveProgressionManager m_ProgressionManager;
    public MoneyManager.SaveMoneyManager m_MoneyManager;
    public ItemManager.SaveItemManager m_ItemManager;
    public SkillManager.SaveSkillManager m_SkillManager;
    public CloneManager.SaveCloneManager m_CloneManager;
    public MessageManager.MessageManagerState m_MessageManager;
    public sCamera.SaveCamera m_Camera;

    public SaveGame()
    {
    }

    /// <summary>
    /// Collects the save of the player's entities (also those out of the scene) and of every other
    /// object with a UID now in the scene but the support drones, and the managers' saves.
    /// </summary>
    public SaveGame(List<InputControl.PlayerEntity> playerEntities, float timeTotal, int agentDeaths, int facilitiesInfiltrated)
    {
        m_CheckSum1 = agentDeaths;
        m_CheckSum2 = facilitiesInfiltrated;
        m_CheckSum3 = timeTotal;

        Dictionary<UID, SaveComponentsNoUID> entities = new Dictionary<UID, SaveComponentsNoUID>();
        IEnumerable<UID> playerUids = playerEntities.Where(p => p != null && p.m_Selectable != null).Select(p => p.m_Selectable.m_UID);
        foreach (UID uid in playerUids.Concat(UnityEngine.Object.FindObjectsOfType<UID>()))
        {
            // A support drone has nothing to save (SaveComponentsNoUID skips it): its owner's drone gear makes it again.
            if (uid != null && !uid.m_Despawned && uid.GetComponent<FlyingSimpleDroneAI>() == null && !entities.ContainsKey(uid))
            {
                entities.Add(uid, new SaveComponentsNoUID(uid.gameObject));
            }
        }
        m_Entities = SaveUIDDictionary<SaveComponentsNoUID>.FromDictionary(entities);

        if (Manager.Exists())
        {
            m_ProgressionManager = SaveOf(Manager.GetProgressionManager(), m => new ProgressionManager.SaveProgressionManager(m));
            m_MoneyManager = SaveOf(Manager.GetMoneyManager(), m => new MoneyManager.SaveMoneyManager(m));
            m_ItemManager = SaveOf(Manager.GetItemManager(), m => new ItemManager.SaveItemManager(m));
            m_SkillManager = SaveOf(Manager.GetSkillManager(), m => new SkillManager.SaveSkillManager(m));
            m_CloneManager = SaveOf(Manager.GetCloneManager(), m => new CloneManager.SaveCloneManager(m));
            m_MessageManager = SaveOf(Manager.GetMessageManager(), m => m.GetSaveData());
            m_Camera = SaveOf(Manager.GetCamera(), m => new sCamera.SaveCamera(m));
        }
    }

    /// <summary>
    /// The manager's save, null without the manager (the networked ones exist only while a game is hosted).
    /// </summary>
    private static TSave SaveOf<TManager, TSave>(TManager manager, Func<TManager, TSave> save) where TManager : Component where TSave : class
    {
        return manager != null ? save(manager) : null;
    }

    #region Users

    public static UserData CurrentUser
    {
        get { return ms_CurrentUser; }
        set
        {
            ms_CurrentUser = value;
            ms_ActiveSlot = LegacySlot - 1;
            if (OnCurrentUserChanged != null)
            {
                OnCurrentUserChanged();
            }
        }
    }

    public static string UsersFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Users"); }
    }

    public static string GetUserFolder(string userName)
    {
        return Path.Combine(UsersFolder, userName);
    }

    public static bool UserFolderExists(string userName)
    {
        return ValidUserName(userName) && Directory.Exists(GetUserFolder(userName));
    }

    /// <summary>
    /// Not empty and usable as a folder name.
    /// </summary>
    public static bool ValidUserName(string userName)
    {
        return !string.IsNullOrEmpty(userName) && userName.Trim().Length == userName.Length
               && userName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && userName != "." && userName != "..";
    }

    public static List<UserData> GetUsers()
    {
        List<UserData> users = new List<UserData>();
        if (Directory.Exists(UsersFolder))
        {
            foreach (string folder in Directory.GetDirectories(UsersFolder).OrderBy(f => f))
            {
                UserData user = UserData.Load(Path.GetFileName(folder));
                if (user != null)
                {
                    users.Add(user);
                }
            }
        }
        return users;
    }

    public static UserData GetUser(string userName)
    {
        return UserFolderExists(userName) ? UserData.Load(userName) : null;
    }

    public static UserData CreateUser(string userName)
    {
        UserData user = new UserData(userName);
        user.Save();
        if (AddDeleteUserEvent != null)
        {
            AddDeleteUserEvent();
        }
        return user;
    }

    #endregion

    #region Slots

    private static string GetSlotPath(int slot)
    {
        if (slot == LegacySlot || CurrentUser == null)
        {
            return Path.Combine(Application.persistentDataPath, "savegame.xml");
        }
        string fileName = slot == AutoSaveSlot ? "autosave.xml" : "save" + slot + ".xml";
        return Path.Combine(GetUserFolder(CurrentUser.UserName), fileName);
    }

    /// <summary>
    /// The current user's slots and autosave; without a user, the one save file.
    /// </summary>
    public static List<SaveSlotInfo> GetSaveSlots()
    {
        List<SaveSlotInfo> slots = new List<SaveSlotInfo>();
        if (CurrentUser == null)
        {
            slots.Add(GetSaveSlotInfo(LegacySlot));
            return slots;
        }
        for (int slot = 0; slot <= AutoSaveSlot; slot++)
        {
            slots.Add(GetSaveSlotInfo(slot));
        }
        return slots;
    }

    private static SaveSlotInfo GetSaveSlotInfo(int slot)
    {
        string path = GetSlotPath(slot);
        bool empty = !File.Exists(path);
        // The slot's name is put in the player's language where the list shows it; the title is the save's time.
        string title = empty ? string.Empty : File.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm");
        return new SaveSlotInfo(title, slot, empty, slot == AutoSaveSlot);
    }

    /// <summary>
    /// The save files of the current user, newest first.
    /// </summary>
    public static List<string> GetCurrentUserSaveFiles()
    {
        List<string> files = new List<string>();
        if (CurrentUser != null)
        {
            for (int slot = 0; slot <= AutoSaveSlot; slot++)
            {
                if (File.Exists(GetSlotPath(slot)))
                {
                    files.Add(GetSlotPath(slot));
                }
            }
        }
        return files.OrderByDescending(f => File.GetLastWriteTime(f)).ToList();
    }

    /// <summary>
    /// The slot of the user's newest save, or -1 with none.
    /// </summary>
    public static int GetFirstUserSaveSlot()
    {
        List<string> files = GetCurrentUserSaveFiles();
        if (files.Count == 0)
        {
            return -1;
        }
        for (int slot = 0; slot <= AutoSaveSlot; slot++)
        {
            if (GetSlotPath(slot) == files[0])
            {
                return slot;
            }
        }
        return -1;
    }

    public static SaveSlotInfo GetFirstUserSaveSlotInfo()
    {
        return GetSaveSlotInfo(GetFirstUserSaveSlot());
    }

    /// <summary>
    /// True for the slot that the game in play was last loaded from or saved to.
    /// </summary>
    public static bool IsActive(int slot)
    {
        return slot == ms_ActiveSlot;
    }

    public static bool HasActiveSave()
    {
        return ms_ActiveSlot >= LegacySlot && File.Exists(GetSlotPath(ms_ActiveSlot));
    }

    #endregion

    #region Save and load

    public bool Save(int slot)
    {
        string path = GetSlotPath(slot);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGame));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, this);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("SaveGame: failed to write " + path + ": " + e);
            return false;
        }
        if (slot != AutoSaveSlot)
        {
            ms_ActiveSlot = slot;
        }
        return true;
    }

    public bool SaveActive()
    {
        return HasActiveSave() && Save(ms_ActiveSlot);
    }

    public bool SaveAuto()
    {
        return Save(AutoSaveSlot);
    }

    /// <summary>
    /// The save in the slot, or null when there is none or it can't be read.
    /// </summary>
    public static SaveGame Load(int slot)
    {
        string path = GetSlotPath(slot);
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGame));
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                SaveGame saveGame = (SaveGame)serializer.Deserialize(stream);
                ms_ActiveSlot = slot;
                return saveGame;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("SaveGame: failed to read " + path + ": " + e);
            return null;
        }
    }

    public static SaveGame LoadActive()
    {
        return HasActiveSave() ? Load(ms_ActiveSlot) : null;
    }

    public static float GetLoadProgressPct(int phase)
    {
        return phase <= 0 ? 1f : (float)phase / PhaseCount;
    }

    /// <summary>
    /// Runs one load phase and returns the next, 0 when the load is complete.
    /// </summary>
    public int RestoreFromSave(int phase)
    {
        switch (phase)
        {
            case PhaseReset:
                Reset();
                return PhaseManagers;
            case PhaseManagers:
                RestoreManagers();
                return PhaseRestore;
            case PhaseRestore:
                RestoreComponents();
                return PhaseComplete;
            default:
                if (OnLoadComplete != null)
                {
                    OnLoadComplete();
                }
                return 0;
        }
    }

    private static void Reset()
    {
        for (int pass = 0; pass < (int)ResetPass.COUNT; pass++)
        {
            if (OnReset != null)
            {
                OnReset(pass, pass == (int)ResetPass.COUNT - 1);
            }
        }
    }

    /// <summary>
    /// Each manager gets its save back through its own FromSave, after the reset put its defaults back.
    /// </summary>
    private void RestoreManagers()
    {
        if (!Manager.Exists())
        {
            return;
        }
        ProgressionManager progressionManager = Manager.GetProgressionManager();
        Restore(progressionManager, m_ProgressionManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetMoneyManager(), m_MoneyManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetItemManager(), m_ItemManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetSkillManager(), m_SkillManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetCloneManager(), m_CloneManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetMessageManager(), m_MessageManager, (m, s) => m.FromSave(s));
        Restore(Manager.GetCamera(), m_Camera, (m, s) => m.FromSave(s));
        // The districts entered and the resources are announced again for the restored progression.
        Restore(progressionManager, m_ProgressionManager, (m, s) => m.HackeyFromSaveStuff());
    }

    private static void Restore<TManager, TSave>(TManager manager, TSave save, Action<TManager, TSave> fromSave) where TManager : Component where TSave : class
    {
        if (manager == null || save == null)
        {
            return;
        }
        try
        {
            fromSave(manager, save);
        }
        catch (Exception e)
        {
            Debug.LogError(" Load Exception " + e);
        }
    }

    /// <summary>
    /// Each saved component goes back to the component of the same type on its object.
    /// </summary>
    private void RestoreComponents()
    {
        if (m_Entities == null || m_Entities.m_Values == null)
        {
            return;
        }
        foreach (KeyValuePair<UID, SaveComponentsNoUID> entity in m_Entities.ToDictionary())
        {
            Component[] components = entity.Key.GetComponentsInChildren<Component>();
            foreach (SaveComponentBase save in entity.Value.m_Components)
            {
                Component component = components.FirstOrDefault(c => c is ILoadSave && c.GetType().ToString() == save.GetName());
                if (component == null)
                {
                    Debug.LogError("SaveGame: no " + save.GetName() + " on " + entity.Key.name);
                    continue;
                }
                try
                {
                    ((ILoadSave)component).FromSave(save);
                }
                catch (Exception e)
                {
                    Debug.LogError(" Load Exception " + e);
                }
            }
        }
    }

    /// <summary>
    /// The position that tells an object apart in a save.
    /// </summary>
    public static Vector3 GetUniquePos(GameObject go)
    {
        return go.transform.position;
    }

    #endregion
}
