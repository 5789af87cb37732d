/*
 * Builds the application object: it sets core constants and the start-navigation service first.
 * Then it creates three app-wide objects and registers each one under two interfaces, so both
 * interfaces of a pair resolve to one shared instance.
 */
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Application;
using Cirrious.MvvmCross.Interfaces.ServiceProvider;
using Cirrious.MvvmCross.Interfaces.ViewModels;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core;

namespace Nortaren
{
    public class NortarenApp
        : MvxApplication, IMvxServiceProducer
    {
        public NortarenApp()
        {
            // Runs before the other registrations, so CoreConstants are already set when those
            // objects are created.
            InitialiseStartNavigation();

            // One instance backs both IMessageReporter and IMessageSource, so both interfaces
            // resolve to the same object and its state.
            var messagePresenter = new ErrorApplicationObject();
            this.RegisterServiceInstance<IMessageReporter>(messagePresenter);
            this.RegisterServiceInstance<IMessageSource>(messagePresenter);

            var internetActivityService = new InternetActivityApplicationObject();
            this.RegisterServiceInstance<IInternetActivityService>(internetActivityService);
            this.RegisterServiceInstance<IInternetActivityReporter>(internetActivityService);

            var favoritesOperationsManager = new FavoritesManager();
            this.RegisterServiceInstance<IFavoritesManagerClient>(favoritesOperationsManager);
            this.RegisterServiceInstance<IFavoritesManager>(favoritesOperationsManager);
        }

        protected void InitialiseStartNavigation()
        {
            CoreConstants.AppInternalName = "YOUR_APP_INTERNAL_NAME";
            CoreConstants.AppVersion = ApplicationConstants.AppVersion;
            var startApplicationObject = new StartApplicationObject();
            this.RegisterServiceInstance<IMvxStartNavigation>(startApplicationObject);
        }
    }
}
