/*
 * Abstract descriptor of a map tool: subclasses supply display text, type, which input edge starts
 * the tool, whether it is an edit tool or blocks panning, and its start and cancel actions.
 */
using System;
using UnityEngine;

namespace Dorvorio.Pres.Input.Tools
{
    public abstract class DorvorioTool
    {
        public abstract string Name { get; }
        public abstract Sprite Icon { get; }
        public abstract string TooltipText { get; }
        public abstract ToolType Type { get; }
        public abstract StartActionInput StartInput { get; }
        public abstract bool EditMode { get; }
        public abstract bool BlockPan { get; }
        public abstract Action StartToolAction { get; }
        public abstract Action OnCancel { get; }
    }
}
