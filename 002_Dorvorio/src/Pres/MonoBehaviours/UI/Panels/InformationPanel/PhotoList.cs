using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    /// <summary>
    /// A grid of photos in an info panel tab: slots are reserved first, then filled by index as the
    /// images arrive.
    /// </summary>
    public class PhotoList : MonoBehaviour
    {
        [SerializeField] private GridLayoutGroup _grid;
        [SerializeField] private Image _slotPrefab;

        private readonly List<Image> _slots = new List<Image>();

        /// <summary>The loader the images come from, as given to Init.</summary>
        public object ImageLoader { get; private set; }

        private GridLayoutGroup Grid => _grid != null ? _grid : (_grid = GetComponent<GridLayoutGroup>() ?? gameObject.AddComponent<GridLayoutGroup>());

        /// <summary>Number of columns of the grid (at least one).</summary>
        public int Columns
        {
            get => Grid.constraintCount;
            set
            {
                Grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                Grid.constraintCount = Mathf.Max(1, value);
            }
        }

        /// <summary>
        /// Reserves <paramref name="slotCount"/> empty slots.
        /// </summary>
        public void Init(int slotCount, object imageLoader = null)
        {
            ImageLoader = imageLoader;
            Columns = Mathf.Min(3, slotCount);
            while (_slots.Count < slotCount)
            {
                AddSlot();
            }
            for (int i = 0; i < _slots.Count; i++)
            {
                _slots[i].sprite = null;
                _slots[i].gameObject.SetActive(i < slotCount);
            }
        }

        /// <summary>
        /// Shows the image in the slot at <paramref name="index"/>, adding slots as needed; a
        /// negative index uses the first empty slot (or a new one).
        /// </summary>
        public void SetImage(Sprite sprite, int index)
        {
            if (index < 0)
            {
                index = _slots.FindIndex(s => s.gameObject.activeSelf && s.sprite == null);
                if (index < 0)
                {
                    index = _slots.Count;
                }
            }
            while (_slots.Count <= index)
            {
                AddSlot();
            }
            var slot = _slots[index];
            slot.sprite = sprite;
            slot.preserveAspect = true;
            slot.gameObject.SetActive(true);
        }

        private void AddSlot()
        {
            Image slot;
            if (_slotPrefab != null)
            {
                slot = Instantiate(_slotPrefab, Grid.transform);
            }
            else
            {
                var slotObject = new GameObject($"Photo {_slots.Count}", typeof(RectTransform));
                slotObject.transform.SetParent(Grid.transform, false);
                slot = slotObject.AddComponent<Image>();
            }
            _slots.Add(slot);
        }
    }
}
