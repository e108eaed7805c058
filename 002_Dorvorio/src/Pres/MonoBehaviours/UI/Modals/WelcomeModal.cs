/*
 * Declares a modal that holds a serialized change-log container. Its Init and SetTheme do nothing,
 * and its header and size properties, which are never assigned, return null and a zero vector.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
public class WelcomeModal : ModalBase
{
    [SerializeField]
    private RectTransform _changeLogContainer;

    public override string ModalHeader { get; }
    public override Vector2 ModalSize { get; }

    public override void Init()
    {
    }

    public override void SetTheme(IUiStyle style)
    {
    }
}
}
