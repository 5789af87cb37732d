/*
 * Plain data for one menu entry, whose navigation target is resolved from a type name string.
 */
namespace Nortaren.ViewModels.Menu
{
    using System;
    using System.Collections.Generic;

    public class MenuListItem
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string IconUrl { get; set; }

        public string NavigationViewModelString { get; set; }

        public Type NavigationViewModelType
        {
            get
            {
                // Resolved on every read; Type.GetType returns null when no type matches the name.
                return Type.GetType(this.NavigationViewModelString);
            }
        }

        public Dictionary<string, string> NavigationParams { get; set; }

        private bool isSelected;

        /// <summary>
        /// Changes raise no notification; MenuListItemViewModel raises it after setting the flag.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
            }
        }
    }
}
