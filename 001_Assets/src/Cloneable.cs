/*
 * Builds a list of degradable modifiers for an object that has a UID, and prices scan info for
 * that object. Each game object in m_ModifierFactories can supply several ICloneableModiferFactory
 * components, and each factory adds one new CloneableModifier. The random seed is set from the
 * object's NID around that loop, so repeated calls on the same object can draw the same values.
 * The scan cost is scaled by the support agent's multiplier when that agent exists. Awake removes
 * null factory entries before anything reads the list.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UID))]
public class Cloneable : MonoBehaviour, IRespawnable {
    [Tooltip("Collection of game objects, each game object can support any number of \"IModifierFactory\"s A new modifier will be created for every IModifierFactory found, and attached to the cloneable object which in turn will be passed on to new clones created from the cloneable")]
    public List<GameObject> m_ModifierFactories;

    protected float m_ScanCost = 50;

    [PublicAPI]
    public GameObject Original {
        get {
            UID uid = gameObject.GetComponent<UID>();
            // Falls back to null when no UID component is found, so callers must handle a missing
            // prefab.
            return uid ? uid.Prefab() : null;
        }
    }

    [PublicAPI]
    public List<ModifierData5L> GetModifierDatas() {
        return GetCloneableModifers().Select(_x => _x.GetModifierData()).ToList();
    }

    UID UID {
        get {return GetComponent<UID>();}
    }

    public float PurchaseInfoCost {
        get {
            AgentAI agent = AgentAI.GetAgent(AgentAI.AgentClass.Support);
            // When a support agent exists, the base cost is multiplied by its modifier, so a
            // multiplier of 0.5 turns 50 into 25; without an agent the plain cost is returned.
            if (agent != null)
                return m_ScanCost * agent.m_Modifiers.GetModifier(ModifierType.WorldScanInfoCostMultiplier);

            return m_ScanCost;
        }
    }

    public List<CloneableModifier> GetCloneableModifers() {
        // The push and pop must stay paired around the loop so the caller's random state is
        // restored after the factories draw their values.
        int randomSeed = (int)UID.GetNID();
        Utils.PushSetRandomSeed(randomSeed);
        List<CloneableModifier> clonableModifiers = new List<CloneableModifier>();
        foreach (GameObject modifierFactory in m_ModifierFactories) {
            // Modifiers are appended in list order and then in component order, so reordering
            // m_ModifierFactories changes the order of the returned modifiers.
            ICloneableModiferFactory[] modifierFactories = modifierFactory.GetInterfaces<ICloneableModiferFactory>();
            foreach (ICloneableModiferFactory factory in modifierFactories)
                clonableModifiers.Add(factory.NewCloneableModifer());
        }
        Utils.PopRandomSeed();
        return clonableModifiers;
    }

    public void Respawned(bool _fromNetwork) {}

    void Awake() {
        // Null entries are logged once and then removed, so later loops over the list only meet
        // assigned objects.
        if (m_ModifierFactories.Contains(null)) {
            Debug.LogErrorFormat("{0}.ModifierFactories contains null references", name);
            m_ModifierFactories.RemoveAll(_modifier => _modifier == null);
        }
    }
}
