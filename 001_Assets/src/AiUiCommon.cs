/*
 * Two contracts for AI entity UI: one builds a RectTransform, the other holds an AIEntity.
 */
using UnityEngine;

internal interface IEntityUi
{
	RectTransform CreateUi();
}

internal interface IAiUiElement
{
	AIEntity AIEntity { get; set; }
}
