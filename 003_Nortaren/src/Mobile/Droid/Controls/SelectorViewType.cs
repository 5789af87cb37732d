namespace Nortaren.Mobile.Droid.Controls
{
    /// <summary>
    /// тип вьюхи
    /// </summary>
    public enum SelectorViewType
    {
        /// <summary>
        /// группа радиобаттонов
        /// </summary>
        RadioGroup = 0,
        /// <summary>
        /// спинер
        /// </summary>
        Spiner = 1,
        /// <summary>
        /// тексовая вьюха
        /// </summary>
        Text = 2,
        /// <summary>
        /// неизвестная вьюха (для заглушки)
        /// </summary>
        Unknown = 3,
    }
}
