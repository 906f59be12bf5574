using System.IO;
using System.Xml.Serialization;

/// <summary>
/// A player profile: its name and configuration, kept in the user's folder beside their saves.
/// Users made in code (dev users) are not persistent until saved.
/// </summary>
public class UserData
{
    public const string UserFileName = "user.xml";

    public string m_UserName;
    public UserConfiguration m_UserConfiguration = new UserConfiguration();

    [XmlIgnore]
    public bool m_Persistent;

    public UserData()
    {
    }

    public UserData(string userName)
    {
        m_UserName = userName;
    }

    public string UserName
    {
        get { return m_UserName; }
    }

    public UserConfiguration UserConfiguration
    {
        get { return m_UserConfiguration; }
    }

    /// <summary>
    /// True for a user that has been written to its folder.
    /// </summary>
    public bool Persistent
    {
        get { return m_Persistent; }
    }

    public bool IsConfigurationComplete()
    {
        return m_UserConfiguration != null && m_UserConfiguration.IsComplete();
    }

    /// <summary>
    /// Writes the user into its folder; false when that fails.
    /// </summary>
    public bool Save()
    {
        try
        {
            string folder = SaveGame.GetUserFolder(m_UserName);
            Directory.CreateDirectory(folder);
            XmlSerializer serializer = new XmlSerializer(typeof(UserData));
            using (FileStream stream = new FileStream(Path.Combine(folder, UserFileName), FileMode.Create))
            {
                serializer.Serialize(stream, this);
            }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("UserData: failed to save " + m_UserName + ": " + e);
            return false;
        }
        m_Persistent = true;
        return true;
    }

    /// <summary>
    /// The user saved in the folder of that name, or null.
    /// </summary>
    public static UserData Load(string userName)
    {
        string path = Path.Combine(SaveGame.GetUserFolder(userName), UserFileName);
        if (!File.Exists(path))
        {
            return null;
        }
        XmlSerializer serializer = new XmlSerializer(typeof(UserData));
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            UserData userData = (UserData)serializer.Deserialize(stream);
            userData.m_Persistent = true;
            return userData;
        }
    }
}
