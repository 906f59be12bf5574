/// <summary>
/// Named item locations, with NONE first so the default value 0 means no location.
/// </summary>
public enum ItemLocationID
{
	NONE,
	testID_01,
	testID_02,
	testID_03,
	redLightPolice,
	redLightGuard,
	redLightBank,
	redLightCCTV,
	redLightRepair,
	redLightCompoundA_1_BlackMarket,
	redLightCompoundA_2_Business,
	redLightCompoundA_3_MafiaHotel,
	redLightCompoundB_1_SupplyDocks,
	redLightCompoundB_2_Barracks,
	redLightCompoundB_3_Armoury
}
