/*
 * Stores the data used to dress characters and draws random outfits from it. The data is mesh
 * items per body slot, material items per material slot, and skin, hair and clothes color
 * palettes, each weighted per wardrobe type. Every per-type array (item weights, slot chances,
 * palette weights) is indexed by the integer value of WardrobeType, and the slot chance tables by
 * BodySlot, so those enums also fix the layout of the stored arrays. Mesh and material draws
 * filter candidates through the items' IsUsable checks, then pick one with a cumulative weighted
 * walk. Color draws walk the palettes the same way, caching each type's weight sum on first use.
 * Lookups by UID, palette name or palette index serve callers that keep earlier choices, and an
 * optional child WardrobeTypeConfigMap supplies per-type, per-sex overrides.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// The random draws read m_MeshItems, m_MaterialItems, m_ChanceTo, m_ChanceToFemale and the palette
/// lists as they are, so those must be filled in serialized data before any draw.
/// </summary>
public class WardrobeManager : MonoBehaviour
{
  // This is used by WardrobeManagerEditor.cs, I wanted to make these
  // protected, but they must be public for the property drawer to work
  public int m_MeshMask = 0;
  public int m_AttachmentMask = 0;
  public long m_WardrobeTypeMask = 0;

  // Used to give every Mesh and Material a unique ID that can be referenced by other data
  [HideInInspector] public int m_UIDCounter = 0;
  /// <summary>
  /// Material UIDs are numbered apart from m_UIDCounter, so the same number can name both a mesh
  /// and a material. GetMeshItem and GetMaterialItem search separate lists for that reason.
  /// </summary>
  [HideInInspector] public int m_MaterialUIDCounter = 0;
  
  // If this is not null, it will check for config overrides  
  protected WardrobeTypeConfigMap m_WardrobeConfigMap = null;
  /// <summary>
  /// On first access this looks for the map on this object and its children and keeps it. If none
  /// is found the field stays null, so every later access searches again and callers such as
  /// GetWardrobeOverride must handle null.
  /// </summary>
  public WardrobeTypeConfigMap WardrobeTypeConfigMap
  {
    get
    {
      // Caches the value
      if (m_WardrobeConfigMap != null)
        return m_WardrobeConfigMap;
      else
        return m_WardrobeConfigMap = GetComponentInChildren<WardrobeTypeConfigMap>();
    }
  }

  /// <summary>
  /// This starts with zero bits. EditorMaskHasWardrobeType treats any type beyond its current
  /// length as unset, so reading it before it is sized returns false rather than throwing.
  /// </summary>
  public BitArray m_WardrobeTypeMaskArray = new BitArray(0);

  /// <summary>
  /// It is marked Serializable so instances can be stored with inspector data. It pairs a body slot
  /// with an integer ID.
  /// </summary>
  [System.Serializable]
  public class WardrobeItemOverride
  {
    public BodySlot m_BodySlot;
    public int m_ID;
  }
  
  
  /// <summary>
  /// Each member's integer value is the index into every per-type array here: MeshItem and
  /// MaterialItem m_Weights, ColorPallet m_Weights and BodySlotChance m_Chances. Inserting or
  /// reordering members would shift the meaning of all stored arrays. Example: Guard is 4, so
  /// m_Weights[4] is an item's weight for guards.
  /// </summary>
  public enum WardrobeType
  {
    Civilian,                   //  0
    Punk,                       //  1
    Affluent,                   //  2
    Vagrant,                    //  3
    Guard,                      //  4
    Vendor,                     //  5
    Prostitute,                 //  6
    Scientist,                  //  7
    AgentSoldier,               //  8
    AgentSupport,               //  9
    AgentAssassin,              // 10
    AgentHacker,                // 11
    AgentSoldierBacker,         // 12
    AgentSupportBacker,         // 13
    AgentAssassinBacker,        // 14
    AgentHackerBacker,          // 15
    CorpSoldier,                // 16
    CorpSoldierArmor,           // 17
    CorpSoldierShield,          // 18
    CorpSoldierArmorShield,     // 19
    CorpHeavy,                  // 20
    CorpHeavyShield,            // 21
    CorpAssassin,               // 22
    CorpHacker,                 // 23
    CorpCommander,              // 24
    Police,                     // 25
    MechMini,                   // 26
    MechBiped,                  // 27
    MechSpider,                 // 28
    DroneAttack,                // 29
    Civilian2,                  // 30
    Punk2,                      // 31
    Affluent2,                  // 32
    Vagrant2,                   // 33
    Guard2,                     // 34
    Vendor2,                    // 35
    Prostitute2,                // 36
    Scientist2,                 // 37
    TEST,                       // 38
    RussianSoldier,             // 39
    RussianSoldierArmor,        // 40
    RussianHeavy,               // 41
    RussianCommander,           // 42
    RussianHacker,              // 43
    RussianAssassin,            // 44
    RussianMechMini,            // 45
    RussianMechBiped,           // 46
    RussianMechSpider,          // 47
    RussianDroneAttack,         // 48
    EternalsSoldier,            // 49
    EternalsSoldierArmor,       // 50
    EternalsHeavy,              // 51
    EternalsCommander,          // 52
    EternalsHacker,             // 53
    EternalsAssassin,           // 54
    EternalsMechMini,           // 55
    EternalsMechBiped,          // 56
    EternalsMechSpider,         // 57
    EternalsDroneAttack,        // 58
    Valrafen,                    // 59
    PlayerDroneAttack,          // 60
    PlayerDroneMedic,           // 61
    PlayerDroneShield,          // 62
    CorpRiotShield,             // 63
    RussianRiotShield,          // 64
    EternalsRiotShield,         // 65
    BackerPonting,              // 66
    BackerMcWilliams,           // 67
    BackerEtienne,              // 68
    BackerDuncan,               // 69
    BackerBreiseth,             // 70
    BackerZautner,              // 71
    BackerTyson,                // 72
    BackerCool,                 // 73
    BackerWeaver,               // 74
    BackerSmith,                // 75
    BackerSwanson,              // 76
    BackerHou,                  // 77
    BackerRoberts,              // 78
    BackerWard,                 // 79
    BackerGlazyrin,             // 80
    BackerVanGrass,             // 81
    BackerMacDonald,            // 82
    BackerTrzmiel,              // 83
    BackerHeuvel,               // 84
    BackerZemes,                // 85
    BackerHeyman,               // 86
    BackerChalmers,             // 87
    BackerStephens,             // 88
    BackerBuckley,              // 89
    BackerAlKuybeyyer,          // 90
    BackerPRGuy,                // 91
    /// <summary>
    /// This is the last member, at 92, so a per-type array needs at least 93 entries before every
    /// member can index it.
    /// </summary>
    Prisoner,                   //     92
  };

  /// <summary>
  /// Returns true for exactly the eight agent types, standard and backer. This is the same set as
  /// WardrobeTypeGroups.Agents, so the two must be kept in step.
  /// </summary>
  public static bool AgentWardrobeType(WardrobeType wardrobeType)
  {
    switch (wardrobeType)
    {
      case WardrobeType.AgentSoldier:
      case WardrobeType.AgentSupport:
      case WardrobeType.AgentAssassin:
      case WardrobeType.AgentHacker:
      case WardrobeType.AgentSoldierBacker:
      case WardrobeType.AgentSupportBacker:
      case WardrobeType.AgentAssassinBacker:
      case WardrobeType.AgentHackerBacker:
        return true;
      default:
        return false;
    }
  }
  
  /// <summary>
  /// Both on an item fits either sex, and Both as a request matches items of any sex; the IsUsable
  /// methods apply this rule.
  /// </summary>
  public enum Sex
  {
    Both,
    Male,
    Female
  };

  // This must be the same as the ColorType enum in FPLV2ShaderInspector.cs
  public enum ColorPalletType
  {
    Skin = 0,
    Hair = 1,
    Clothes = 2,
  }

  public class WardrobeTypeGroups
  {
    public static readonly WardrobeType[] StandardAgents =
    {
      WardrobeType.AgentSoldier,
      WardrobeType.AgentSupport,
      WardrobeType.AgentAssassin,
      WardrobeType.AgentHacker,
    };
    
    public static readonly WardrobeType[] BackerAgents = 
    {
      WardrobeType.AgentSoldierBacker, 
      WardrobeType.AgentSupportBacker, 
      WardrobeType.AgentAssassinBacker, 
      WardrobeType.AgentHackerBacker,
    };
    
    /// <summary>
    /// Static fields initialize in textual order, so StandardAgents and BackerAgents already exist
    /// when this runs. The result is a new array with the four standard types first, then the four
    /// backer ones.
    /// </summary>
    public static readonly WardrobeType[] Agents = StandardAgents.Concat(BackerAgents).ToArray();
  }


  /// <summary>
  /// A switch maps each wardrobe type to a short code. A value with no case, such as an integer
  /// cast outside the enum, falls through and returns the empty string s started with.
  /// </summary>
  public string GetTypeName(WardrobeType t)
  {
    string s = string.Empty;
    switch (t)
    {
      case WardrobeType.Civilian:
        s = "Civ";
        break;
      case WardrobeType.Punk:
        s = "Pnk";
        break;
      case WardrobeType.Affluent:
        s = "Aff";
        break;
      case WardrobeType.Vagrant:
        s = "Vag";
        break;
      case WardrobeType.Guard:
        s = "Grd";
        break;
      case WardrobeType.Vendor:
        s = "Ven";
        break;
      case WardrobeType.Prostitute:
        s = "Pro";
        break;
      case WardrobeType.Scientist:
        s = "Sci";
        break;
      case WardrobeType.AgentSoldier:
        s = "ASol";
        break;
      case WardrobeType.AgentSupport:
        s = "ASup";
        break;
      case WardrobeType.AgentAssassin:
        s = "AAss";
        break;
      case WardrobeType.AgentHacker:
        s = "AHac";
        break;
      case WardrobeType.AgentSoldierBacker:
        s = "BSol";
        break;
      case WardrobeType.AgentSupportBacker:
        s = "BSup";
        break;
      case WardrobeType.AgentAssassinBacker:
        s = "BAss";
        break;
      case WardrobeType.AgentHackerBacker:
        s = "BHac";
        break;
      case WardrobeType.CorpSoldier:
        s = "CSol";
        break;
      case WardrobeType.CorpSoldierArmor:
        s = "CSA";
        break;
      case WardrobeType.CorpSoldierShield:
        s = "CSS";
        break;
      case WardrobeType.CorpSoldierArmorShield:
        s = "CSAS";
        break;
      case WardrobeType.CorpHeavy:
        s = "CHea";
        break;
      case WardrobeType.CorpHeavyShield:
        s = "CHS";
        break;
      case WardrobeType.CorpAssassin:
        s = "CAss";
        break;
      case WardrobeType.CorpHacker:
        s = "CHac";
        break;
      case WardrobeType.CorpCommander:
        s = "CCom";
        break;
      case WardrobeType.Police:
        s = "Pol";
        break;
      case WardrobeType.MechMini:
        s = "MMin";
        break;
      case WardrobeType.MechBiped:
        s = "MBip";
        break;
      case WardrobeType.MechSpider:
        s = "MSpi";
        break;
      case WardrobeType.DroneAttack:
        s = "DAtk";
        break;
      case WardrobeType.Civilian2:
        s = "Civ2";
        break;
      case WardrobeType.Punk2:
        s = "Pnk2";
        break;
      case WardrobeType.Affluent2:
        s = "Aff2";
        break;
      case WardrobeType.Vagrant2:
        s = "Vag2";
        break;
      case WardrobeType.Guard2:
        s = "Grd2";
        break;
      case WardrobeType.Vendor2:
        s = "Ven2";
        break;
      case WardrobeType.Prostitute2:
        s = "Pro2";
        break;
      case WardrobeType.Scientist2:
        s = "Sci2";
        break;
      case WardrobeType.TEST:
        s = "Test";
        break;
      case WardrobeType.RussianSoldier:
        s = "RSol";
        break;
      case WardrobeType.RussianSoldierArmor:
        s = "RSA";
        break;
      case WardrobeType.RussianHeavy:
        s = "RHea";
        break;
      case WardrobeType.RussianCommander:
        s = "RCom";
        break;
      case WardrobeType.RussianHacker:
        s = "RHac";
        break;
      case WardrobeType.RussianAssassin:
        s = "RAss";
        break;
      case WardrobeType.RussianMechMini:
        s = "RMMi";
        break;
      case WardrobeType.RussianMechBiped:
        s = "RMBi";
        break;
      case WardrobeType.RussianMechSpider:
        s = "RMSp";
        break;
      case WardrobeType.RussianDroneAttack:
        s = "RDAt";
        break;
      case WardrobeType.EternalsSoldier:
        s = "ESol";
        break;
      case WardrobeType.EternalsSoldierArmor:
        s = "ESA";
        break;
      case WardrobeType.EternalsHeavy:
        s = "EHea";
        break;
      case WardrobeType.EternalsCommander:
        s = "ECom";
        break;
      case WardrobeType.EternalsHacker:
        s = "EHac";
        break;
      case WardrobeType.EternalsAssassin:
        s = "EAss";
        break;
      case WardrobeType.EternalsMechMini:
        s = "EMMi";
        break;
      case WardrobeType.EternalsMechBiped:
        s = "EMBi";
        break;
      case WardrobeType.EternalsMechSpider:
        s = "EMSp";
        break;
      case WardrobeType.EternalsDroneAttack:
        s = "EDAt";
        break;
      case WardrobeType.Valrafen:
        s = "DENG";
        break;
      case WardrobeType.PlayerDroneAttack:
        s = "ADAt";
        break;
      case WardrobeType.PlayerDroneMedic:
        s = "ADMe";
        break;
      case WardrobeType.PlayerDroneShield:
        s = "ADSh";
        break;
      case WardrobeType.CorpRiotShield:
        s = "CRio";
        break;
      case WardrobeType.RussianRiotShield:
        s = "RRio";
        break;
      case WardrobeType.EternalsRiotShield:
        s = "ERio";
        break;
      case WardrobeType.BackerPonting: s = "BPo"; break;
      case WardrobeType.BackerMcWilliams: s = "BMc"; break;
      case WardrobeType.BackerEtienne: s = "BEt"; break;
      case WardrobeType.BackerDuncan: s = "BDu"; break;
      case WardrobeType.BackerBreiseth: s = "BBr"; break;
      case WardrobeType.BackerZautner: s = "BZA"; break;
      case WardrobeType.BackerTyson: s = "BTy"; break;
      case WardrobeType.BackerCool: s = "BCo"; break;
      case WardrobeType.BackerWeaver: s = "BWe"; break;
      case WardrobeType.BackerSmith: s = "BSm"; break;
      case WardrobeType.BackerSwanson: s = "BSw"; break;
      case WardrobeType.BackerHou: s = "BHo"; break;
      case WardrobeType.BackerRoberts: s = "BRo"; break;
      case WardrobeType.BackerWard: s = "BWa"; break;
      case WardrobeType.BackerGlazyrin: s = "BGl"; break;
      case WardrobeType.BackerVanGrass: s = "BVa"; break;
      case WardrobeType.BackerMacDonald: s = "BMa"; break;
      case WardrobeType.BackerTrzmiel: s = "BTr"; break;
      case WardrobeType.BackerHeuvel: s = "BHe"; break;
      case WardrobeType.BackerZemes: s = "BZe"; break;
      case WardrobeType.BackerHeyman: s = "BHey"; break;
      case WardrobeType.BackerChalmers: s = "BCh"; break;
      case WardrobeType.BackerStephens: s = "BSt"; break;
      case WardrobeType.BackerBuckley: s = "BBu"; break;
      case WardrobeType.BackerAlKuybeyyer: s = "BAl"; break;
      case WardrobeType.BackerPRGuy: s = "BPR"; break;
      case WardrobeType.Prisoner: s = "Pri"; break;
    }
    return s;
  }

  /// <summary>
  /// Returns null when no WardrobeTypeConfigMap is found; otherwise it returns whatever the map
  /// gives for this type and sex. The property is read twice, but after a successful first lookup
  /// the second read only returns the cached field.
  /// </summary>
  public WardrobeConfigData GetWardrobeOverride(WardrobeType wardrobeType, Sex sex)
  {
    return WardrobeTypeConfigMap == null ? null : WardrobeTypeConfigMap.GetWardrobeConfigOverride(wardrobeType, sex);
  }

  /// <summary>
  /// The integer value indexes m_ChanceTo and m_ChanceToFemale, so the same ordering rule as
  /// WardrobeType applies. GetRandomMeshItem returns null for a slot whose value is past the end of
  /// m_ChanceTo.
  /// </summary>
  public enum BodySlot
  {
    Head,         // 0 - used in WardrobeSetup.cs as the index for m_BodyTransforms
    UpperBody,    // 1
    LowerBody,    // 2
    SholderL,     // 3
    SholderR,     // 4
    Helmet,       // 5
    Hair,         // 6
    Eyes,         // 7
    Chin,         // 8
    TorsoFull,    // 9
    Back,         // 10 Was U_Body_Back
    Chest,        // 11
    ClavicleL,    // 12
    ClavicleR,    // 13
    ElbowL,       // 14
    ElbowR,       // 15
    ForearmL,     // 16
    ForearmR,     // 17
    ThighL,       // 18
    ThighR,       // 19
    HipL,         // 20
    HipR,         // 21
    KneeL,        // 22
    KneeR,        // 23
    ShinL,        // 24
    ShinR,        // 25
    HandL,        // 26
    HandR,        // 27
    PortraitCamera,     // 28
    Prop1,        // 29
  };
  
  public class BodySlotGroups
  {
    /// <summary>
    /// The three slots are listed in this order, not enum order: Eyes (7), Chin (8), then Helmet
    /// (5).
    /// </summary>
    public static readonly BodySlot[] Accessories =
    {
      BodySlot.Eyes,
      BodySlot.Chin,
      BodySlot.Helmet,
    };
  }

  public enum MaterialSlot
  {
    /// <summary>
    /// Zero is the default, so an unset MaterialSlot field means the item keeps its default
    /// material.
    /// </summary>
    UseDefaultMaterial = 0,
    Head,
    Hair,
    ClothesUpper,
    ClothesLower,
    Skin,
  };

  public enum AccessoryOptions
  {
    Default,
    None,
    Copy,
  };

  //----------------------------------------------------------------------------
  // m_Weights list is how much this is weighted against other Mesh Items being chosen to be used by a given Wardrobe Type
  // m_Weights = 0 means that the mesh is locked and can only be loaded via the UseableBy or the NotUseableBy arrays,
  // or from the AgentTypeOverride or the CharacterTypeOverride
  // UseableBy - if the list is not empty, this item can be used by these wardrobe types,
  //   regardless of the value set in the m_Weights list
  // NotUseableBy - if this list is non-empty, this item will specifically not be useable by these wardrobe types
  [System.Serializable] public class MeshItem
  {
    /// <summary>
    /// GetMeshItem matches on this and GetNamesAndIDsForBodySlot reports it. Items whose UID was
    /// never set all share 0, and GetMeshItem then returns the first of them.
    /// </summary>
    public int m_UID = 0;
    public bool m_UIExpanded;
    /// <summary>
    /// The name is computed from the assigned assets, not stored. The skinned mesh's name wins over
    /// the attachment's, and the placeholder text appears when neither is set.
    /// </summary>
    public string m_Name
    {
      get
      {
        if (m_SkinnedMesh != null)
          return m_SkinnedMesh.name;
        else if (m_Attachment != null)
          return m_Attachment.name;
        else
          return "!! Nothing Assigned";
      }
    }
    public string m_ShroudFileName = string.Empty;
    // THIS IS USED BY WardrobeManagerEditor.cs
    // THE ORDER AND MEANING OF THIS BIT FIELD SHOULD MATCH THE ORDER AND MEANING OF WardrobeTypeConfigFlags in WardrobeConfigOverride.cs
    public int m_RestrictionMask = 0;
    public bool m_UseabilityExpanded = false;
    
    public BodySlot m_Slot;
    public Sex m_Sex;
    public Transform m_Attachment;
    public Transform m_HeavyAttachment;
    public bool m_BodyPart = false;
    public WardrobeType[] m_UseableBy = new WardrobeType[0];
    public WardrobeType[] m_NotUseableBy = new WardrobeType[0];
    /// <summary>
    /// This needs one entry per WardrobeType value, because IsUsable and GetRandomMeshItem index it
    /// directly by the type's integer.
    /// </summary>
    public float[] m_Weights = new float[0];
    public SkinnedMeshRenderer m_SkinnedMesh;
    public SkinnedMeshRenderer m_HeavySkinnedMesh;
    public MaterialSlot m_MaterialSlot;

    /// <summary>
    /// The checks run in a fixed order that sets precedence. A wrong slot or sex fails first; then
    /// m_NotUseableBy excludes a type even if m_UseableBy also lists it; then m_UseableBy admits
    /// regardless of weight; only after that does a positive weight decide. Example: a Male item
    /// requested for Female fails, but requested for Both it passes the sex check.
    /// </summary>
    public bool IsUsable(WardrobeType wardrobeType, Sex sex, BodySlot slot)
    {
      if (m_Slot != slot)
        return false;

      if (m_Sex != Sex.Both && sex != Sex.Both && sex != m_Sex)
        return false;

      if (m_NotUseableBy.Length > 0 && m_NotUseableBy.Contains(wardrobeType))
        return false;

      // If m_UseableBy.Length > 0, the mesh ignores all other restrictions and remaining
      // weights and allows the mesh to be usable by the WardrobeType as long as it is
      // in the list provided by m_UseableBy
      if (m_UseableBy.Length > 0 && m_UseableBy.Contains(wardrobeType))
        return true;

      // A zero or negative weight makes the item unusable unless m_UseableBy admitted it above.
      return m_Weights[(int) wardrobeType] > 0;
    }

    public SkinnedMeshRenderer GetSkinnedMesh(bool getHeavyMesh = false)
    {
      // When the heavy variant is wanted but not assigned, this falls back to m_SkinnedMesh, which
      // may itself be null. GetAttachmentObj below applies the same fallback to attachments.
      return getHeavyMesh && m_HeavySkinnedMesh != null ? m_HeavySkinnedMesh : m_SkinnedMesh;
    }

    public Transform GetAttachmentObj(bool getHeavyMesh = false)
    {
      return getHeavyMesh && m_HeavyAttachment != null ? m_HeavyAttachment : m_Attachment;
    }

    public bool BodyPart
    {
      get { return m_BodyPart; }
    }
  }

//----------------------------------------------------------------------------
// Special case detail: You can use the same material on two different body parts and
// because only the head or the clothes will actually use the color, they will both get the color.

  [System.Serializable]
  public class MaterialItem
  {
    /// <summary>
    /// This starts at -1, unlike MeshItem.m_UID at 0, so an unassigned material never matches a
    /// lookup for ID 0.
    /// </summary>
    public int m_UID = -1;
    public bool m_UIExpanded;
    public bool m_UIMeshIDsExpanded;

    public string m_Name
    {
      get { return m_Material != null ? m_Material.name : "!! Material Not Assigned"; }
    }

    /// <summary>
    /// It is indexed by WardrobeType value like MeshItem.m_Weights. A positive entry is the only
    /// way a material becomes usable for a type, because MaterialItem has no include or exclude
    /// lists.
    /// </summary>
    public float[] m_Weights;

    public MaterialSlot m_ColorSlot;
    /// <summary>
    /// IsUsable filters on this slot; m_ColorSlot plays no part in it.
    /// </summary>
    public MaterialSlot m_MaterialSlot;
    public Sex m_Sex;

    public List<int> m_MeshIDs;
    public Material m_Material;

    /// <summary>
    /// Uses the same sex rule as MeshItem.IsUsable, but weight alone admits the item. The weight is
    /// read before the slot is compared, so m_Weights must cover the type even for items in other
    /// slots.
    /// </summary>
    public bool IsUsable(WardrobeType wardrobeType, Sex sex, MaterialSlot slot)
    {
      return !(m_Sex != Sex.Both && sex != Sex.Both && sex != m_Sex) && m_Weights[(int) wardrobeType] > 0 &&
        m_MaterialSlot == slot;
    }
  }

//----------------------------------------------------------------------------

  public enum ColorSlot
  {
    Body=0,
    ClothesUpper=1,
    ClothesLower=2,
  };

  /// <summary>
  /// One palette class serves three roles, set by which list holds it. Skin palettes are read at
  /// m_Colors[0], hair palettes at [0] and [1], and clothes palettes at the five indices named
  /// below.
  /// </summary>
  [System.Serializable]
  public class ColorPallet
  {
    /// <summary>
    /// These are indices into m_Colors for clothes palettes. A clothes palette needs at least five
    /// colors, since TrimColor is 4.
    /// </summary>
    public const int UpperPrimaryColor = 0;
    public const int UpperSecondaryColor = 1;
    public const int LowerPrimaryColor = 2;
    public const int LowerSecondaryColor = 3;
    public const int TrimColor = 4;

    public string m_Name;
    public ColorPalletType m_Type;
    public bool m_UIExpanded;
    /// <summary>
    /// Per-WardrobeType weights for the weighted palette draw in GetRandomColorPallet.
    /// </summary>
    public float[] m_Weights = new float[0];
    public Color[] m_Colors = new Color[0];

    public Color GetColor(int index)
    {
      return m_Colors[index];
    }
  }

  [System.Serializable]
  public class BodySlotChance
  {
    /// <summary>
    /// Indexed by WardrobeType value. GetRandomMeshItem compares the entry with Random.value, so 0
    /// leaves the slot empty and 0.25 fills it about a quarter of the time.
    /// </summary>
    public float[] m_Chances = new float[0];
  };

  /// <summary>
  /// Caches the summed palette weights per wardrobe type for skin, hair and clothes, filled on the
  /// first draw for each type. Entries are never recomputed, so palette weights changed after a
  /// type's first draw are not reflected in its sum.
  /// </summary>
  private Dictionary<WardrobeType, float> m_SkinColorTotalWeights = new Dictionary<WardrobeType, float>();
  private Dictionary<WardrobeType, float> m_HairColorTotalWeights = new Dictionary<WardrobeType, float>();
  private Dictionary<WardrobeType, float> m_ClothesColorTotalWeights = new Dictionary<WardrobeType, float>();

  /// <summary>
  /// Indexed first by BodySlot value, then by WardrobeType value. For Female requests
  /// m_ChanceToFemale is read instead, so it needs entries for every slot below m_ChanceTo's
  /// length.
  /// </summary>
  public BodySlotChance[] m_ChanceTo = new BodySlotChance[0];
  public BodySlotChance[] m_ChanceToFemale = new BodySlotChance[0];

  public MeshItem[] m_MeshItems;
  public List<MaterialItem> m_MaterialItems;

  public List<ColorPallet> m_SkinColorPallets = new List<ColorPallet>();
  public List<ColorPallet> m_HairColorPallets = new List<ColorPallet>();
  public List<ColorPallet> m_ClothesColorPallets = new List<ColorPallet>();

  private void Awake()
  {
  }

  /// <summary>
  /// Linear search by UID. With duplicate UIDs the first in array order wins, and null means no
  /// match.
  /// </summary>
  public MeshItem GetMeshItem(int id)
  {
    for (int i = 0; i < m_MeshItems.Length; i++)
    {
      MeshItem item = m_MeshItems[i];
      if (item.m_UID == id)
      {
        return item;
      }
    }
    return null;
  }

  /// <summary>
  /// Same search as GetMeshItem over the material list; the first match wins, and null means none.
  /// </summary>
  public MaterialItem GetMaterialItem(int id)
  {
    foreach (MaterialItem item in m_MaterialItems)
    {
      if (item.m_UID == id)
      {
        return item;
      }
    }
    return null;
  }

  /// <summary>
  /// Makes two random draws. First a per-slot, per-type chance decides whether the slot gets
  /// anything at all; then a weighted pick is made among usable items. Only the slot index is
  /// bounds-checked; the chance tables and every item's weights must cover the wardrobe type. Null
  /// means either the chance roll failed or no item qualified.
  /// </summary>
  public MeshItem GetRandomMeshItem(WardrobeType wardrobeType, Sex sex, BodySlot slot)
  {
    if ((int) slot >= m_ChanceTo.Length)
      return null;

    float chanceTo = m_ChanceTo[(int) slot].m_Chances[(int) wardrobeType];
    // Female requests replace the chance with the female table; Male and Both use m_ChanceTo.
    if (sex == Sex.Female)// female specific chances
    {
      chanceTo = m_ChanceToFemale[(int) slot].m_Chances[(int) wardrobeType];
    }

    float rand = Random.value;
    // With chanceTo 0.3, a roll of 0.2 goes on to pick an item and a roll of 0.5 returns null.
    if (rand < chanceTo)
    {
      List<MeshItem> useableItems = new List<MeshItem>();

      // 1st, count up all the useable items for this wardrobe type
      // 2nd, set total weights and create of list of the useable items
      float totalWeight = 0;
      foreach (MeshItem item in m_MeshItems)
      {
        float weight = item.m_Weights[(int) wardrobeType];
        
        // Because weight > 0 is required here as well, an item admitted only through m_UseableBy
        // with zero weight is not collected by this draw.
        if (item.IsUsable(wardrobeType, sex, slot) && weight > 0)
        {
          totalWeight += weight;
          useableItems.Add(item);
        }
      }

      // 3rd, now make a random choice
      totalWeight *= Random.value;
      // Cumulative walk: the total was scaled by a fresh random value, and weights are subtracted
      // in list order until the remainder reaches 0. Example: weights 2, 3 and 5 give a total of
      // 10; a value of 0.45 gives 4.5, which drops to 2.5 after the first item and -0.5 after the
      // second, so the second item is returned.
      for (int i = 0; i < useableItems.Count; i++)
      {
        totalWeight -= useableItems[i].m_Weights[(int) wardrobeType];
        if (totalWeight <= 0)
        {
          return useableItems[i];
        }
      }
    }
    return null; // No item found for this slot
  }

  /// <summary>
  /// Uses the same weighted walk as GetRandomMeshItem but without the chance roll first. Candidates
  /// come from MaterialItem.IsUsable, which already requires a positive weight, and null is
  /// returned when no material qualifies for the slot.
  /// </summary>
  public MaterialItem GetRandomMaterialItem(WardrobeType wardrobeType, Sex sex, MaterialSlot slot)
  {
    // 1st, count up all the useable items for this wardrobe type
    // 2nd, set total weights and create of list of the useable items
    List<MaterialItem> useableItems = new List<MaterialItem>();

    float totalWeight = 0;
    foreach (MaterialItem item in m_MaterialItems)
    {
      if (item.IsUsable(wardrobeType, sex, slot))
      {
        totalWeight += item.m_Weights[(int) wardrobeType];
        useableItems.Add(item);
      }
    }

    // 3rd, now make a random choice
    totalWeight *= Random.value;
    for (int i = 0; i < useableItems.Count; i++)
    {
      totalWeight -= useableItems[i].m_Weights[(int) wardrobeType];
      if (totalWeight <= 0)
      {
        return useableItems[i];
      }
    }
    return null; // No item found for this slot
  }

  /// <summary>
  /// On the first call for a type, this sums that type's weights over the skin palettes and then
  /// reuses the cached sum. The pick is made by GetRandomSingleColor, which returns the chosen
  /// palette's first color.
  /// </summary>
  public Color GetRandomSkinColor(WardrobeType wardrobeType)
  {
    // The 1st time that this is called, we need to calculated the total weights for each
    // of the wardrobe types for the skin color list
    if (!m_SkinColorTotalWeights.ContainsKey(wardrobeType))
    {
      float totalWeight = 0;
      foreach (ColorPallet pallet in m_SkinColorPallets)
      {
        totalWeight += pallet.m_Weights[(int) wardrobeType];
      }

      m_SkinColorTotalWeights.Add(wardrobeType, totalWeight);
    }

    return GetRandomSingleColor(wardrobeType, m_SkinColorPallets, m_SkinColorTotalWeights[wardrobeType]);
  }

  /// <summary>
  /// Computes the weight total lazily in the same way as skin color, but takes the first two colors
  /// of the drawn palette, so each hair palette needs at least two colors.
  /// </summary>
  public void GetRandomHairColor(WardrobeType wardrobeType, out Color hairColor1, out Color hairColor2)
  {
    // The 1st time that this is called, we need to calculated the total weights for each
    // of the wardrobe types for the hair color list
    if (!m_HairColorTotalWeights.ContainsKey(wardrobeType))
    {
      float totalWeight = 0;
      foreach (ColorPallet pallet in m_HairColorPallets)
      {
        totalWeight += pallet.m_Weights[(int) wardrobeType];
      }

      m_HairColorTotalWeights.Add(wardrobeType, totalWeight);
    }

    ColorPallet randomPallet = GetRandomColorPallet(wardrobeType, m_HairColorPallets, m_HairColorTotalWeights[wardrobeType]);
    hairColor1 = randomPallet.m_Colors[0];
    hairColor2 = randomPallet.m_Colors[1];
  }

  // Use this for getting the skin or hair color because they only return a single color
  Color GetRandomSingleColor(WardrobeType wardrobeType, List<ColorPallet> colors, float totalWeight)
  {
    // Reads index 0 of the chosen palette, so a palette with no colors throws here.
    return GetRandomColorPallet(wardrobeType, colors, totalWeight).m_Colors[0];
  }

  /// <summary>
  /// Picks a palette with the cumulative walk shown in GetRandomMeshItem, using the total passed in
  /// by the caller instead of recomputing it. When the drawn value is exactly 0, as it always is
  /// when the total is 0, the first palette is returned whatever its weight. If the walk ends
  /// without a pick, it logs through VelleZo.LogErrorSQL and returns null.
  /// </summary>
  ColorPallet GetRandomColorPallet(WardrobeType wardrobeType, List<ColorPallet> colors, float totalWeight)
  {
    float randomWeight = Random.value * totalWeight;
    if (colors.Count > 0)
    {
      foreach (ColorPallet pallet in colors)
      {
        randomWeight -= pallet.m_Weights[(int) wardrobeType];
        if (randomWeight <= 0)
        {
          return pallet;
        }
      }
    }

    VelleZo.LogErrorSQL(
      "Should never get here. Total weight may be wrong: " + wardrobeType + ", " + totalWeight, null);
    return null;
  }

  /// <summary>
  /// Searches only the clothes palettes, by exact, case-sensitive name. When no name matches, it
  /// logs and returns the first clothes palette instead of null, so the list must hold at least one
  /// palette.
  /// </summary>
  public ColorPallet GetColorPalette(string paletteName)
  {
    foreach (ColorPallet pallet in m_ClothesColorPallets)
    {
      if (pallet.m_Name.Equals(paletteName))
      {
        return pallet;
      }
    }

    Debug.LogError("Could not find color palette " + paletteName + " returning first");
    return m_ClothesColorPallets[0];
  }

  /// <summary>
  /// Unlike GetColorPalette(string), a missing name gives -1 with no log, and GetColorPalette(int)
  /// turns that -1 back into null.
  /// </summary>
  public int GetColorPaletteIndex(string paletteName)
  {
    for (int j = 0; j < m_ClothesColorPallets.Count; j++)
    {
      if (m_ClothesColorPallets[j].m_Name.Equals(paletteName))
      {
        return j;
      }
    }

    return -1;
  }

  /// <summary>
  /// Unpacks the five named color slots of the palette chosen by name. Because
  /// GetColorPalette(string) falls back, an unknown name yields the first palette's colors.
  /// </summary>
  public void GetClothesColors(string colorPaletteName, out Color upperPrimaryColor, out Color upperSecondaryColor,
    out Color lowerPrimaryColor, out Color lowerSecondaryColor, out Color trimColor)
  {
    ColorPallet pallet = GetColorPalette(colorPaletteName);
    upperPrimaryColor = pallet.m_Colors[ColorPallet.UpperPrimaryColor];
    upperSecondaryColor = pallet.m_Colors[ColorPallet.UpperSecondaryColor];
    lowerPrimaryColor = pallet.m_Colors[ColorPallet.LowerPrimaryColor];
    lowerSecondaryColor = pallet.m_Colors[ColorPallet.LowerSecondaryColor];
    trimColor = pallet.m_Colors[ColorPallet.TrimColor];
  }

  /// <summary>
  /// The random counterpart of the by-name overload: it draws a clothes palette weighted for the
  /// type, with the total cached on first use as for skin and hair.
  /// </summary>
  public void GetClothesColors(
    WardrobeType wardrobeType, out Color upperPrimaryColor, out Color upperSecondaryColor,
    out Color lowerPrimaryColor, out Color lowerSecondaryColor, out Color trimColor)
  {
    upperPrimaryColor = Color.white;
    upperSecondaryColor = Color.white;
    lowerPrimaryColor = Color.white;
    lowerSecondaryColor = Color.white;
    trimColor = Color.white;

    // The 1st time that this is called, we need to calculated the total weights for each
    // of the wardrobe types for the clothes color list
    if (!m_ClothesColorTotalWeights.ContainsKey(wardrobeType))
    {
      float totalWeight = 0;
      foreach (ColorPallet pallet in m_ClothesColorPallets)
      {
        totalWeight += pallet.m_Weights[(int) wardrobeType];
      }

      m_ClothesColorTotalWeights.Add(wardrobeType, totalWeight);
    }

    ColorPallet randomPallet = GetRandomColorPallet(wardrobeType, m_ClothesColorPallets, m_ClothesColorTotalWeights[wardrobeType]);

    upperPrimaryColor = randomPallet.m_Colors[ColorPallet.UpperPrimaryColor];
    upperSecondaryColor = randomPallet.m_Colors[ColorPallet.UpperSecondaryColor];
    lowerPrimaryColor = randomPallet.m_Colors[ColorPallet.LowerPrimaryColor];
    lowerSecondaryColor = randomPallet.m_Colors[ColorPallet.LowerSecondaryColor];
    trimColor = randomPallet.m_Colors[ColorPallet.TrimColor];
  }

  /// <summary>
  /// Returns, as a new array in list order, the clothes palettes whose weight for the type is not
  /// zero; negative weights count as not zero here.
  /// </summary>
  public ColorPallet[] GetClothingColorPalettes(WardrobeType wardrobeType)
  {
    return m_ClothesColorPallets.Where(x => x.m_Weights[(int) wardrobeType] != 0f).ToArray();
  }

  /// <summary>
  /// Returns null both for the -1 that GetColorPaletteIndex gives on a miss and for indices past
  /// the end of the list.
  /// </summary>
  public ColorPallet GetColorPalette(int colorPaletteIndex)
  {
    if (colorPaletteIndex == -1 || colorPaletteIndex >= m_ClothesColorPallets.Count)
      return null;

    return m_ClothesColorPallets[colorPaletteIndex];
  }

  /// <summary>
  /// Matches with Equals, which ColorPallet does not override, so this finds the same instance
  /// rather than a palette with equal contents. It returns -1 when the instance is absent.
  /// </summary>
  public int GetColorPaletteIndex(ColorPallet colorPalette)
  {
    for (int i = 0; i < m_ClothesColorPallets.Count; i++)
    {
      if (m_ClothesColorPallets[i].Equals(colorPalette))
      {
        return i;
      }
    }

    return -1;
  }

  /// <summary>
  /// Builds parallel arrays in m_MeshItems order, so names[i] and ids[i] describe the same item.
  /// The names come from m_Name and can be the placeholder text for items with nothing assigned.
  /// </summary>
  public void GetNamesAndIDsForBodySlot(BodySlot slot, out string[] names, out int[] ids)
  {
    List<string> nameList = new List<string>();
    List<int> idList = new List<int>();

    for (int i = 0; i < m_MeshItems.Length; i++)
    {
      if (m_MeshItems[i].m_Slot == slot)
      {
        nameList.Add(m_MeshItems[i].m_Name);
        idList.Add(m_MeshItems[i].m_UID);
      }
    }
    names = nameList.ToArray();
    ids = idList.ToArray();
  }

  // This is used by WardrobeManagerEditor.cs
  public bool EditorMaskHasWardrobeType(WardrobeType j)
  {
    // Returns false for any type whose value is at or beyond the bit array's length. Example:
    // Prisoner (92) with a 50-bit array gives false.
    return (int) j < m_WardrobeTypeMaskArray.Length && m_WardrobeTypeMaskArray[(int) j];
  }

  public static void SetAllTrimColor(Color color)
  {
    // This is static and does not touch this component's data. It passes the same color to the
    // m_Wardrobe of every agent returned by AgentAI.GetAgents.
    foreach (AgentAI agent in AgentAI.GetAgents())
      agent.m_Wardrobe.SetTrimColor(color);
  }
}
