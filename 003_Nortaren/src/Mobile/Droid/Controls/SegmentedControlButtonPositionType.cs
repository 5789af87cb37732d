/*
 * Position of a button within a segmented control: left, right, middle or single.
 */
using System;

namespace Nortaren.Mobile.Droid.Controls
{
    public enum SegmentedControlButtonPositionType
    {
        Left,
        Right,
        Middle,
        Single
    }
}
