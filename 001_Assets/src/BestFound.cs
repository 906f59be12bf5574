/// <summary>
/// Callback signature that receives a single UID and returns nothing.
/// </summary>
public delegate void BestFound(UID _uid);
