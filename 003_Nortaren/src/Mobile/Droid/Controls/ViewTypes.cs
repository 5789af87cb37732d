namespace Nortaren.Mobile.Droid.Controls
{
    /// <summary>
    /// тип селектора
    /// </summary>
    public enum ViewTypes
    {
        /// <summary>
        /// горизонтальный селектор дат
        /// </summary>
        DatesSelector = 0,
        /// <summary>
        /// горизонтальный селектор групп/агендций
        /// </summary>
        GroupSelector = 1,
        SegmentedControl = 2
    }
}
