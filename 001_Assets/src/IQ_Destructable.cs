/*
 * Quest capability interfaces, each one small and optional: descriptions, purchase details,
 * rewards, targets, pings, VIP, entity lookup and description filtering, setup, teardown and task
 * completion or cancel notices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IQ_GetDescriptions
{
    /// <summary>
    /// Calls to the Obsolete GetDescriptions draw a warning, while GetDescriptionData returns
    /// structured QuestBase.DescriptionData.
    /// </summary>
    [Obsolete]
    List<string> GetDescriptions();
    List<QuestBase.DescriptionData> GetDescriptionData();
}

/// <summary>
/// Same description data as IQ_GetDescriptions, without the obsolete string list and with a
/// Transform added.
/// </summary>
public interface IQ_GetDescriptions_NEW
{
    List<QuestBase.DescriptionData> GetDescriptionData();
    Transform GetTransform();
}

public interface IQ_Purchasable
{
    int GetCost ();
    string GetPurchaseTitle();
    bool PurchaseInfo();
    bool CanBePurchased();
}

public interface IQ_GetRewards
{
    List<string> GetRewardDescriptions();
}

public interface IQ_GetTargets
{
    List<Transform> GetTargets();
}

public interface IQuestOwner
{
    void TaskComplete(QuestBase task);
    void TaskCanceled(QuestBase task);
}

public interface IQ_Destructable
{
    void Destructor();
}

public interface IQ_Initialize
{
    void Initialize();
}

public interface IQ_GetVIP
{
    UID GetVIP();
}

public interface IQ_GetAIEntity
{
    AIEntity GetAIEntity();
    string FilterDescription(string str);
}

public interface IQ_GetPings
{
    List<Transform> GetPingTargets();
}

public interface IQ_RewardDescription
{
    string GetRewardDescription();
}
