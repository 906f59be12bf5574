/// <summary>
/// The tabs that AIExample_Tabs splits its inspector into; each member is tied to one of them.
/// </summary>
public enum MyTabs
{
	TabA,
	TabB,
	TabC
}
