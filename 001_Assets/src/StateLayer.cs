/// <summary>
/// The layers of an AI's state stack; StateStack keeps one stack a layer and indexes them by these
/// values, so each must stay below 3. MOVEMENT is index 0, the layer looked at first.
/// </summary>
public enum StateLayer
{
    MOVEMENT = 0,
    UPPERBODY = 1,
    DRIVING = 2,
}
