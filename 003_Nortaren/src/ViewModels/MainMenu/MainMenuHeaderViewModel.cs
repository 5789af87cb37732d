/*
 * Supplies the main menu header with conference branding, reading the Value field of the first
 * Metadata item whose Parameter is AccentColor or LogoUrl.
 */
using Android.Graphics;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using System.Linq;

namespace Nortaren.ViewModels.MainMenu
{
    public class MainMenuHeaderViewModel : BaseViewModel
    {
        public Color BadgeConferenceColor
        {
            get
            {
                var rez = DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata").First()
                                     .Fields["Value"].Value.ToString();
                // ParseColor needs a leading '#', so "FF8800" becomes "#FF8800".
                if (rez[0] != '#')
                    rez = "#" + rez;
                var color = Color.ParseColor(rez);
                // Alpha 0x4E (78 of 255, about 31% opacity) makes the badge color translucent.
                color.A = 0x4E;
                return color;
            }
        }
        public string ConferenceLogo
        {
            get
            {
                return DataManager.GetItemsWhere("Parameter", "LogoUrl", "Metadata").First()
                                  .Fields["Value"].Value.ToString();
            }
        }
    }
}
