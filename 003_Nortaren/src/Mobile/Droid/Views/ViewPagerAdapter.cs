/*
 * Supplies survey page fragments to SurveyView's ViewPager. Count follows SurveyUI.Pages and is 0
 * while the view model, its SurveyUI or its Pages is null. GetItem builds a new SurveySubpageView
 * for each position it is asked for, shares the view model and pager view with it, and marks the
 * final position as the sending page.
 */
using Android.OS;
using Android.Support.V4.App;
using Nortaren.ViewModels.Survey;
using System.Linq;
namespace Nortaren.Mobile.Droid.Views
{
	public class ViewPagerAdapter : FragmentStatePagerAdapter
    {
        private SurveyViewModel surveyViewModel;
        SurveyView surveyView;

        public ViewPagerAdapter(Android.Support.V4.App.FragmentManager fm, SurveyViewModel surveyViewModel, SurveyView surveyView)
            : base(fm)
        {
            this.surveyViewModel = surveyViewModel;
            this.surveyView = surveyView;
            this.surveyView = surveyView;
        }

        public override int Count
        {
            get
            {
                if (this.surveyViewModel != null && this.surveyViewModel.SurveyUI != null && this.surveyViewModel.SurveyUI.Pages != null)
                    return this.surveyViewModel.SurveyUI.Pages.Count();

                return 0;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            // With 4 pages, positions 0 to 2 show questions and position 3 shows the send panel.
            return new SurveySubpageView(surveyViewModel, position, surveyView, (position == this.Count - 1));
        }
    }
}
