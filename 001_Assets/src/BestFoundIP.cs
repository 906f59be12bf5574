/// <summary>
/// Callback signature that receives a single InvestigationPoint and returns nothing.
/// </summary>
public delegate void BestFoundIP(InvestigationPoint _uid);
