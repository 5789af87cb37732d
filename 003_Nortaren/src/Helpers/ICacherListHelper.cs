using Cirrious.CrossCore.Platform;

namespace Nortaren.Helpers
{
    /// <summary>
    /// интерфейс для кэширующего списока
    /// </summary>
    public interface ICacherListHelper
    {
        /// <summary>
        /// вызывать, когда прокрутка началась
        /// </summary>
        bool IsScrolling 
        {
            get;
            set;
        }

    }
}
