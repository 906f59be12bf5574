/// <summary>
/// Faction and object group identifiers, plus fixed multi-group values. MaxGroupCount is 22, one
/// past Gangs at 21, so it counts the real groups.
/// </summary>
public enum GroupID
{
    None                    =    0,
    Resistance              =    1,
    Police                  =    2,
    Corporate               =    3,
    Civs                    =    4,
    Vehicle                 =    5,
    GraphNodes              =    6,
    Unknown                 =    7,
    Scrambled               =    8,
    CoverNode               =    9,
    Pickup                  =   10,
    Scenery                 =   11,
    Cover                   =   12,
    CCTV                    =   13,
    Facility                =   14,
    StatsChanger            =   15,
    JobAddOn                =   16,
    Russian                 =   17,
    Eternals                =   18,
    ScienceFaction          =   19,
    Disconnected            =   20,
    Gangs                   =   21,
    MaxGroupCount           =   22
};

public enum GroupIDMulti
{
    /// <summary>
    /// These are fixed integer literals, and nothing here ties them to GroupID, so changing one
    /// enum leaves the other as it is.
    /// </summary>
    InterestedInSuspiciousActivity  = 393228,
    PossibleCriminals               = 146,
    NonPlayerEnts                   = 393244,
    Everyone                        = 393374
};
