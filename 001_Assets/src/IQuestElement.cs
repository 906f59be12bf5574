/*
 * Exposes the QuestElement that belongs to the implementing object.
 */
using UnityEngine;

public interface IQuestElement
{
    QuestElement GetQuestElement();
}
