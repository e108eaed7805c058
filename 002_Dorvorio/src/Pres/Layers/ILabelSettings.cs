/*
 * Holds editable label display settings: an on/off flag, zoom range, size, pivot corner and
 * offset, with an OnChanged callback slot and ChangeTo for taking another instance's settings.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.Layers
{
    public interface ILabelSettings
    {
        Action OnChanged { get; set; }

        bool IsEnabled { get; set; }
        FloatRange ZoomRange { get; set; }
        Size Size { get; set; }
        CornerAlignment PivotAlignment { get; set; }
        Vector2 Offset { get; set; }

        void ChangeTo(ILabelSettings settings);
    }
}
