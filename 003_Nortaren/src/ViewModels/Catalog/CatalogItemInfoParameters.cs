#region Using Directives



#endregion

namespace Nortaren.ViewModels.Catalog
{
    /// <summary>
    /// Параметры отображения элемента каталога.
    /// </summary>
    public class CatalogItemInfoParameters
    {
        public CatalogItemInfoParameters(int imageHeightInList, bool isTitleNoVisibleInList, bool showFavBtn, bool showSchemeBtn, bool isPhotoGallery)
        {
            this.ImageHeightInList = imageHeightInList;
            this.IsTitleNoVisibleInList = isTitleNoVisibleInList;
            this.ShowFavoriteButton = showFavBtn;
            this.ShowSchemeButton = showSchemeBtn;
            this.IsPhotoGallery = isPhotoGallery;
        }

        /// <summary>
        /// Высота изображения элемента каталога в списке.
        /// </summary>
        public int ImageHeightInList { get; private set; }

        /// <summary>
        /// Надо ли скрывать заголовок у элемента каталога в списке.
        /// </summary>
        public bool IsTitleNoVisibleInList { get; private set; }

        /// <summary>
        /// Надо ли показывать кнопку схемы навигации.
        /// </summary>
        public bool ShowSchemeButton { get; private set; }

        /// <summary>
        /// Надо ли показывать кнопку добавления в избранное у элемента каталога.
        /// </summary>
        public bool ShowFavoriteButton { get; private set; }

        /// <summary>
        /// Это создание галереи фотографий.
        /// </summary>
        public bool IsPhotoGallery { get; private set; }
    }
}
