/*
 * Loads a list of names from an XML text asset when the component wakes, then answers name, gender
 * and random-name queries from it through a static instance. LoadXML scans the sheet elements and
 * passes any sheet named FullNames to ParseFullNames. That method turns each row into a
 * NameElement with an integer ID, a first name, a last name and a sex. The static helpers reach
 * the list through Get, so Awake must have run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Assets.Standard_Assets.Scripts.Utility_Scripts;

public class IdentityManager : MonoBehaviour
{
	public class NameElement
	{
		public int m_id;

		public string m_firstName;

		public string m_lastName;

		public WardrobeManager.Sex m_Sex;
	}

	private const string m_NotFoundPrefix = "### ";

	private static IdentityManager _ptr = null;

	public TextAsset m_NamesXML;

	private List<NameElement> m_NameElements = new List<NameElement>();

	/// <summary>
	/// For males, about 1 call in 150 returns one of these fixed IDs instead of a name of the
	/// matching sex; these IDs are not checked against the loaded list.
	/// </summary>
	static int[]	m_5LivesNameIDs		= { 0, 1, 2, 3, 4 };
	static float	m_ChanceToPick5LivesName	= 1.0f / 150.0f;

	public static IdentityManager Get()
	{
		if (_ptr == null)
		{
			Debug.LogWarning("IdentityManager has not been initialised yet.");
		}
		return _ptr;
	}

	private void Awake()
	{
		_ptr = this;
		LoadXML();
	}

	/// <summary>
	/// Built on first use and shared by all instances, these map sheet and field names to switch
	/// cases.
	/// </summary>
	private static Dictionary<string, int> sheetValues;
	private static Dictionary<string, int> firstNameValues;

	public void LoadXML()
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.LoadXml(m_NamesXML.text);
		XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("sheet");
		foreach (XmlNode sheetNode in xmlNodeList)
		{
			string sheetName = sheetNode.Attributes["name"].Value;
			if (sheetName != null)
			{
				if (sheetValues == null)
				{
					sheetValues = new Dictionary<string, int>(1)
					{
						{"FullNames",0}
					};
				}

				int num;
				if (sheetValues.TryGetValue(sheetName, out num))
				{
					switch (num)
					{
						case 0:
							{
								ParseFullNames(sheetNode);
								break;
							}
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces any previous list. Each row's name attribute becomes its ID, which is logged if
	/// above 32767 but still kept. Unknown field names are skipped, and a gender of anything other
	/// than "M" counts as female.
	/// </summary>
	private void ParseFullNames(XmlNode sheet)
	{
		m_NameElements.Clear();
		foreach (XmlNode childNode in sheet.ChildNodes)
		{
			NameElement nameElement = new NameElement();
			nameElement.m_id = System.Convert.ToInt32(childNode.Attributes["name"].Value);
			if (nameElement.m_id > 32767)
			{
				Debug.LogError("NameID out of range");
			}
			foreach (XmlNode fieldNode in childNode.ChildNodes)
			{
				string fieldName = fieldNode.Attributes["name"].Value;
				if (fieldName != null)
				{
					if (firstNameValues == null)
					{
						firstNameValues = new Dictionary<string, int>(3)
						{
							{"first",0},
							{"last",1},
							{"gender",2}
						};
					}

					int num;
					if (firstNameValues.TryGetValue(fieldName, out num))
					{
						switch (num)
						{
							case 0:
								{
									nameElement.m_firstName = fieldNode.InnerText;
									break;
								}
							case 1:
								{
									nameElement.m_lastName = fieldNode.InnerText;
									break;
								}
							case 2:
								{
									nameElement.m_Sex = ((!(fieldNode.InnerText == "M")) ? WardrobeManager.Sex.Female : WardrobeManager.Sex.Male);
									break;
								}
						}
					}
				}
			}
			m_NameElements.Add(nameElement);
		}
	}

	/// <summary>
	/// Needs at least one loaded name of the given sex, because the index is drawn with
	/// Random.Range over the filtered list's count.
	/// </summary>
	public static int GetRandomNameID(WardrobeManager.Sex _sex)
	{
		if (_sex == WardrobeManager.Sex.Male)
		{
			if (Random.value < m_ChanceToPick5LivesName)
			{
				return m_5LivesNameIDs[Random.Range(0, m_5LivesNameIDs.Length)];
			}
		}

		IdentityManager identityManager = Get();
		List<int> list = new List<int>();
		foreach (NameElement current in identityManager.m_NameElements)
		{
			if (current.m_Sex == _sex)
			{
				list.Add(current.m_id);
			}
		}
		return list[Random.Range(0, list.Count)];
	}

	public static string RandomFirstName()
	{
		IdentityManager identityManager = Get();
		NameElement nameElement = identityManager.m_NameElements.RandomElement();
		return nameElement.m_firstName;
	}

	/// <summary>
	/// Does a linear search and returns Sex.Both when the ID is not loaded.
	/// </summary>
	public static WardrobeManager.Sex GetGender(int m_NameID)
	{
		IdentityManager identityManager = Get();
		foreach (NameElement current in identityManager.m_NameElements)
		{
			if (current.m_id == m_NameID)
			{
				return current.m_Sex;
			}
		}
		return WardrobeManager.Sex.Both;
	}

	/// <summary>
	/// An unknown ID gives the placeholders FIRSTNAME and LASTNAME.
	/// </summary>
	public void GetName(int id, out string firstName, out string lastName)
	{
		for (int i = 0; i < m_NameElements.Count; i++)
		{
			if (m_NameElements[i].m_id == id)
			{
				firstName = m_NameElements[i].m_firstName;
				lastName = m_NameElements[i].m_lastName;
				return;
			}
		}
		firstName = "FIRSTNAME";
		lastName = "LASTNAME";
	}
}
