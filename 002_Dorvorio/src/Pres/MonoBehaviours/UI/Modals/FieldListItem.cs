/*
 * Holds one selectable field entry with its display name, a list-visibility flag that starts true,
 * and its selection state. Each SetSelected call raises OnSelected or OnDeselected with the
 * wrapped IField.
 */
using System;
using Dorvorio.Models.NPD.Fields;
using JetBrains.Annotations;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class FieldListItem
    {
        public readonly string Name;
        public bool IsVisibleInList;
        public readonly IField Field;

        public bool IsSelected { get; private set; }

        public event Action<IField> OnSelected;
        public event Action<IField> OnDeselected;

        public FieldListItem(string name, IField field)
        {
            Name = name;
            IsSelected = false;
            IsVisibleInList = true;
            Field = field;
        }

        [UsedImplicitly]
        public void ToggleSelected()
        {
            // Goes through SetSelected so listeners are notified of the flip.
            SetSelected(!IsSelected);
        }

        /// <summary>
        /// OnSelected fires on selecting, again even if already selected; OnDeselected on
        /// deselecting.
        /// </summary>
        public void SetSelected(bool selected)
        {
            // State is stored before the events fire, so handlers that read IsSelected see the new
            // value.
            IsSelected = selected;

            if (selected)
            {
                OnSelected?.Invoke(Field);
            }
            else
            {
                OnDeselected?.Invoke(Field);
            }
        }
    }
}
