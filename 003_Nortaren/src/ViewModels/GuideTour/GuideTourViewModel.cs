/*
 * Guide tour screen model that supplies language-specific tour image names and commands that
 * advance or close the tour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using System.IO;

namespace Nortaren.ViewModels.GuideTour
{
    public class GuideTourViewModel : BasePageViewModel
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler OnNext = (param0, param1) =>
            {
            };

        public void Init()
        {
        }

        public IEnumerable<string> WelcomeTourImages
        {
            get
            {
                // Uses the part before the first hyphen, e.g. "ru-RU" gives "ru"; a value without
                // a hyphen is used whole.
                var lang = SettingManager.SelectedLanguage.Split('-').First();
                return ApplicationConstants.WelcomeTourImages.Select(name =>
                    {
                        // Inserts the language before the extension and drops any directory part,
                        // e.g. "tour1.png" with "ru" becomes "tour1_ru.png".
                        return string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(name), lang, Path.GetExtension(name));
                    });
            }
        }

        public MvxCommand NextCommand
        {
            get
            {
                // A new command object is created on every read of this property.
                return new MvxCommand(() =>
                    {
                        this.OnNext(this, new EventArgs());
                    });
            }
        }

        public MvxCommand EndCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Closes this view model, ending the tour.
                        this.Close(this);
                    });
            }
        }
    }
}
