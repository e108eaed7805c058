/*
 * Drives a fixed set of six lithotype tiles, bulk plus five named types, as a list selection.
 * BaseInit2 wires each tile and lays out Lithotypes.All through GetAndInitUiItem, which maps each
 * lithotype to its serialized tile. It also installs SelectedChanged, which keeps bulk exclusive:
 * picking bulk leaves only bulk selected, and picking any other type drops bulk.
 * SetCutNumberRatios takes per-type piece counts, rescales the non-bulk ones into a 0.1–0.5 ratio
 * cache and pushes every count to its tile.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    public class LithotypeSelectionInput : AbstractListSelectionInput<Lithotype, LithotypeInput>
    {
        [Header("fixed layout")]
        [SerializeField] private LithotypeInput _bulkInput;
        [SerializeField] private LithotypeInput _sandstoneInput;
        [SerializeField] private LithotypeInput _siltstoneInput;
        [SerializeField] private LithotypeInput _shaleInput;
        [SerializeField] private LithotypeInput _limestoneInput;
        [SerializeField] private LithotypeInput _otherInput;

        
        /// <summary>
        /// A new array is built on each access; its order only sets the order in which tiles are
        /// initialised and themed.
        /// </summary>
        private LithotypeInput[] AllInput => new[]
        {
            _bulkInput, _sandstoneInput, _siltstoneInput, _shaleInput, _limestoneInput, _otherInput
        };

        /// <summary>
        /// Seeded with a zero for each non-bulk type; SetCutNumberRatios overwrites these entries
        /// and adds any other key it is given.
        /// </summary>
        private readonly Dictionary<Lithotype, float> _ratioCache = new Dictionary<Lithotype, float>
        {
            { Lithotypes.Limestone, 0f },
            { Lithotypes.Sandstone, 0f },
            { Lithotypes.Shale, 0f },
            { Lithotypes.Siltstone, 0f },
            { Lithotypes.Other, 0f }
        };
        
        private Lithotype _bulk;

        /// <summary>
        /// Re-entry guard for SelectedChanged while that method changes the selection itself.
        /// </summary>
        private bool _stopRecursive;

        protected override void BaseInit2()
        {
            _bulk = Lithotypes.Bulk;
            
            foreach (LithotypeInput input in AllInput)
            {
                // Tiles are wired before InitLayout, so their clicks are already hooked when the
                // list takes them.
                input.BaseInit();
            }
            
            InitLayout(Lithotypes.All);
            OnSelectedChanged = SelectedChanged;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (LithotypeInput input in AllInput)
            {
                input.SetTheme(style);
            }
        }

        protected override LithotypeInput GetAndInitUiItem(Lithotype item)
        {
            LithotypeInput input = GetInput(item);
            input.Init(item);
            return input;
        }

        private LithotypeInput GetInput(Lithotype lithotype)
        {
            // Matching is by Equals against the known lithotypes; any other value throws, which
            // also stops SetCutNumberRatios partway through.
            if (_bulk.Equals(lithotype)) return _bulkInput;
            if (Lithotypes.Limestone.Equals(lithotype)) return _limestoneInput;
            if (Lithotypes.Sandstone.Equals(lithotype)) return _sandstoneInput;
            if (Lithotypes.Shale.Equals(lithotype)) return _shaleInput;
            if (Lithotypes.Siltstone.Equals(lithotype)) return _siltstoneInput;
            if (Lithotypes.Other.Equals(lithotype)) return _otherInput;

            throw new NotSupportedException("Can't recognize type: " + lithotype.Name);
        }

        public void SetCutNumberRatios(Dictionary<Lithotype, int> numberByType)
        {
            var newRatioRange = new FloatRange(0.1f, 0.5f);
            // The first loop widens this range to the smallest and largest non-bulk counts; bulk
            // is skipped so its total does not stretch the scale.
            FloatRange currentNumberRange = FloatRange.InfiniteReversed;
            foreach (KeyValuePair<Lithotype, int> pair in numberByType)
            {
                if (pair.Key.Equals(_bulk)) continue;

                float from = Math.Min(currentNumberRange.From, pair.Value);
                float to = Math.Max(currentNumberRange.To, pair.Value);
                currentNumberRange = new FloatRange(from, to);
            }

            foreach (KeyValuePair<Lithotype, int> pair in numberByType)
            {
                if (pair.Key.Equals(_bulk)) continue;
                // If RemapValue is linear, counts 2, 6 and 10 give ratios 0.1, 0.3 and 0.5.
                _ratioCache[pair.Key] = FloatRange.RemapValue(currentNumberRange, newRatioRange, pair.Value);
            }

            // Unlike the ratio loops, this loop includes bulk, so the bulk tile also receives its
            // count.
            foreach (KeyValuePair<Lithotype, int> pair in numberByType)
            {
                GetInput(pair.Key).SetCutNumber(pair.Value);
            }
        }

        private void SelectedChanged(Lithotype lithotype, bool isSelected)
        {
            // SetSelected and ChangeSelected below may raise OnSelectedChanged again; the flag
            // makes those nested calls return at once.
            if (_stopRecursive)
                return;

            _stopRecursive = true;

            // Deselection needs no correction, so only selections are handled.
            if (isSelected)
            {
                if (lithotype.Equals(_bulk))
                {
                    SetSelected(_bulk);
                }
                else
                {
                    ChangeSelected(_bulk, false);
                }
            }

            _stopRecursive = false;
        }
    }
}
