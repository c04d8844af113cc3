using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IngredientTracker
{
    /// <summary>
    /// Declaration order fixes each corner's integer value.
    /// </summary>
    public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }
}
