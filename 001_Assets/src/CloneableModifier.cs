/*
 * Stores one modifier amount that drops by a fixed step on each clone until it reaches a floor.
 * The constructor and Clone both copy the ModifierData5L, so degrading one modifier never changes
 * another modifier's data. The nested struct carries only the modifier data. Converting it back
 * sets the step and the minimum to 0.
 */
using System;

[Serializable]
public class CloneableModifier {
    public ModifierData5L   m_ModifierData;
    public float            m_DegradationPerClone;
    public float            m_MinimumValue;


    public CloneableModifier( ModifierData5L modifierData, float degradationPerClone, float minimumValue ) {
        // Copying the data means later degradation never reaches the object the caller passed in.
        m_ModifierData = modifierData.Clone();
        m_DegradationPerClone = degradationPerClone;
        m_MinimumValue = minimumValue;
    }

    public CloneableModifier() {}

    public ModifierData5L GetModifierData() {
        return m_ModifierData;
    }

    public float DegradationPerClone {
        get {return m_DegradationPerClone;}
    }

    public bool Degrade() {
        // Example with a step of 0.1 and a minimum of 1: an amount of 1.25 becomes 1.15, then
        // 1.05, then Max(1, 0.95) = 1. After that the exact comparison is false and the method
        // returns false. An amount already below the minimum, such as 0.8, is raised to 1 and
        // reported as changed.
        if (m_ModifierData.m_Ammount != m_MinimumValue) {
            m_ModifierData.m_Ammount = Math.Max( m_MinimumValue, m_ModifierData.m_Ammount - m_DegradationPerClone );
            return true;
        }
        return false;
    }

    //This is not used by CloneableData.Degrade
    public void CompletelyDegrade() {
        // Sets the amount to the minimum even if it was already below it.
        m_ModifierData.m_Ammount = m_MinimumValue;
    }

    //This returns a new CloneableModifier
    //that has the same m_DegradationPerClone and m_MinimumValue
    //and a copy of m_ModifierData
    public CloneableModifier Clone() {
        return new CloneableModifier( m_ModifierData, m_DegradationPerClone, m_MinimumValue );
    }

    protected bool Equals( CloneableModifier other ) {
        // object.Equals handles null data on either side before it calls the data's own Equals.
        return object.Equals(m_ModifierData, other.m_ModifierData)
            && m_DegradationPerClone.Equals(other.m_DegradationPerClone) 
            && m_MinimumValue.Equals(other.m_MinimumValue);
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals( (CloneableModifier)obj );
    }

    public struct _CloneableModifier {
        public ModifierData5L._ModifierData5L m_ModifierData;

        public static implicit operator _CloneableModifier( CloneableModifier src ) {
            _CloneableModifier retVal = new _CloneableModifier();
            retVal.m_ModifierData = ( ModifierData5L._ModifierData5L ) src.m_ModifierData;
            return retVal;
        }

        public static implicit operator CloneableModifier( _CloneableModifier src ) {
            // With a step and minimum of 0, Degrade leaves a positive amount unchanged but still
            // returns true on each call unless the amount is exactly 0.
            CloneableModifier retVal = new CloneableModifier {
                m_ModifierData = ( ModifierData5L ) src.m_ModifierData,
                m_DegradationPerClone = 0f,
                m_MinimumValue = 0f
            };
            return retVal;
        }
    }
}
