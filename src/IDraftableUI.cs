/*
 * Draftable UI element. It exposes root and content transforms and a selectable component, and it
 * can set its reveal or animate it as a returned DOTween tween. It can also toggle interactivity
 * and choose its tooltip side.
 */
using DG.Tweening;
using LansaLix;
using UnityEngine;

public interface IDraftableUI : IGameUISubComponent
{
	Transform rootTransform { get; }

	Transform contentTransform { get; }

	IGameUIComponent SelectableUI { get; }

	void SetRevealed(bool revealed);

	Tween AnimateReveal();

	void EnableInteractivity(bool interactive);

	void SetTooltipSide(TooltipSide side);
}
