/*
 * Names the four screen corners something can be anchored to.
 */
namespace IngredientTracker
{
    public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }
}
