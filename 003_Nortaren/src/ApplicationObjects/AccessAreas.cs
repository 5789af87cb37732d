namespace Nortaren.ApplicationObjects
{
    public enum AccessAreas
    {
        /// <summary>
        /// Ссылки вида http://..., tel:...
        /// </summary>
        Hyperlinks,

        /// <summary>
        /// Отправка сообщений
        /// </summary>
        SendMessages,

        /// <summary>
        /// Бронирование столиков
        /// </summary>
        BookTable
    }
}
