/*
 * A confirmation modal reused for any warning. SetWarning opens it, sets the message and rewires
 * both buttons so each runs its optional callback and then closes the modal.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
public class WarningModal : ModalBase
{
    public TMP_Text Warning;
    public Button Confirm;
    public Button Cancel;

    public override string ModalHeader => "Warning";
    public override Vector2 ModalSize => new(280, 220);
    public override void Init()
    {
    }

    public void SetWarning(string message, Action onConfirm = null, Action onCancel = null)
    {
        MainCanvas.ModalsContainer.Open<WarningModal>();

        Warning.text = message;
        // Clearing first keeps callbacks from an earlier warning from firing on this one.
        Confirm.onClick.RemoveAllListeners();
        Cancel.onClick.RemoveAllListeners();

        if (onConfirm != null) Confirm.onClick.AddListener(() => onConfirm());
        if (onCancel != null) Cancel.onClick.AddListener(() => onCancel());
        // Added after the callbacks, so on the same click a callback runs before Close.
        Confirm.onClick.AddListener(Close);
        Cancel.onClick.AddListener(Close);
    }
    public override void SetTheme(IUiStyle style)
    {
        foreach (var b in new[] { Confirm, Cancel })
            b.StyleButton(style, SelectableStyle.Standard, true);

        Warning.StyleText(TextType.Header2);
    }

}
}
