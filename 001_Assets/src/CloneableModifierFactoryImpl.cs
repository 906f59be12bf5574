/*
 * Factory component that creates one CloneableModifier for each call. Each call draws a new amount
 * from the INumberGenerator on the linked object and pairs it with the configured degradation step
 * and minimum.
 */
using JetBrains.Annotations;
using UnityEngine;

public class CloneableModifierFactoryImpl : MonoBehaviour, ICloneableModiferFactory {
    [Tooltip("Type of modifier to create")]
    public ModifierType     m_ModifierType;

    [SupportsInterface(typeof(INumberGenerator))]
    [Tooltip("INumberGenerator, supplies the values to use in a generated modifier")]
    public GameObject m_NumberGeneratorObject;
    protected INumberGenerator m_NumberGenerator = null;

    [Tooltip("Each time the cloneable is cloned the modifier is reduced by this much")]
    public float m_ModifierDegradation = 0.1f;

    [Tooltip("The level at which the degradation stops")]
    public float m_MinimumValue = 1.0f;

    INumberGenerator NumberGenerator {
        // The generator interface is looked up on first use and then cached for later calls.
        get {return m_NumberGenerator ?? (m_NumberGenerator = m_NumberGeneratorObject.GetInterface<INumberGenerator>());}
    }

    public CloneableModifier NewCloneableModifer() {
        // Each call draws the next value from the generator, so consecutive modifiers get
        // different amounts whenever the generator's sequence changes.
        ModifierData5L modifier = new ModifierData5L {m_Type = m_ModifierType, m_Ammount = NumberGenerator.Next()};
        return new CloneableModifier(modifier, m_ModifierDegradation, m_MinimumValue);
    }
}
