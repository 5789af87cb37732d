/*
 * Turns app URLs on one fixed host into MvvmCross navigation requests, and also builds such URLs.
 * OpenApplicationUrl first tries the item form, host/conference/collection/id, and maps four
 * collection names to profile view models. Other URLs go to ParseUrlViewModelRequest, which reads
 * the ViewModel form: a type name from the path plus query pairs. CreateEventUrl writes that
 * ViewModel form. IsCurrentlyOpenedChatUrl uses the same parser to compare a conversation URL with
 * the conversation MessagesLogic reports as open. With isFromNotification set, each request
 * carries the clear-backstack presentation bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.ViewModels.Areas;

namespace Nortaren.ViewModels.Helpers
{
    public static class ApplicationUriHelper
    {
        /// <summary>
        /// These options are shared by all four patterns. With IgnoreCase, the host and the
        /// "ViewModel" segment match in any letter case.
        /// </summary>
        private const RegexOptions regexopt = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant;
        private static readonly Regex itemUrlRegex = new Regex(@"http://apps.eventhub.example/(?<InternalConferenceName>[-_\w]+)/(?<InternalCollectionName>[-_\w]+)/(?<Id>\w+)", regexopt);
        /// <summary>
        /// Requires at least one name=value pair after the type name. A bare ".../ViewModel/A.B" is
        /// not accepted, and the parser then returns null.
        /// </summary>
        private static readonly Regex viewModelUrlRegex = new Regex(@"http://apps.eventhub.example/ViewModel/(?<ViewModel>(\w|\.)+)[\?&](?<name>[^&=]+)=(?<value>[^&=]+)", regexopt);
        /// <summary>
        /// This pattern has no unnamed groups, so "name" is group 1 and "value" is group 2. The
        /// parser depends on that numbering.
        /// </summary>
        private static readonly Regex regex_par = new Regex(@"[\?&](?<name>[^&=]+)=(?<value>[^&=]+)", regexopt);
        private static readonly Regex regex_base = new Regex(@"http://apps.eventhub.example/ViewModel/(?<ViewModel>(\w|\.)+)", regexopt);

        public static bool OpenApplicationUrl(string url, IMvxViewPresenter presenter = null, bool isFromNotification = false)
        {
            // While LoadingPageViewModel.Instance is set, no URL is opened and false is returned.
            if (LoadingPageViewModel.Instance != null)
            {
                return false;
            }

            // A presenter passed by the caller takes precedence over the one in the container.
            presenter = presenter ?? Mvx.Resolve<IMvxViewPresenter>();
            if (presenter == null)
            {
                return false;
            }

            if (itemUrlRegex.IsMatch(url))
            {
                var match = itemUrlRegex.Match(url);
                var groups = match.Groups;
                string internalConferenceName = groups["InternalConferenceName"].Value;
                string internalCollectionName = groups["InternalCollectionName"].Value;
                string id = groups["Id"].Value;

                // The switch compares case-sensitively even though the regex ignores case. An item
                // URL with "events" or an unlisted collection falls through to the ViewModel parse
                // below.
                switch (internalCollectionName)
                {
                    case "Participants":
                    {
                        // isFromNotification selects the clear-backstack presentation bundle.
                        // Otherwise an empty bundle is used.
                        presenter.Show(new MvxViewModelRequest(typeof (ExpertProfilePageViewModel),
                            new MvxBundle(new Dictionary<string, string>
                            {
                                {"id", id.ToString()},
                                {"collectionName", "Participants"},
                                {"eventsCollectionName", "Events"}
                            }), isFromNotification ? BaseViewModel.ClearBackstackPresentationBundle : new MvxBundle(), new MvxRequestedBy()));
                        return true;
                    }

                    case "Events":
                    {
                        presenter.Show(
                            new MvxViewModelRequest(typeof (EventProfilePageViewModel),
                                new MvxBundle(new Dictionary<string, string>
                                {
                                    {"id", id.ToString()},
                                    {"collectionName", "Events"},
                                    {"areaCollectionName", "Areas"},
                                    {"expertsCollectionName", "Experts"},
                                    {"eventTagsCollectionName", "EventTags"}
                                }), isFromNotification ? BaseViewModel.ClearBackstackPresentationBundle : new MvxBundle(), new MvxRequestedBy()));
                        return true;
                    }

                    case "Areas":
                    {
                        presenter.Show(new MvxViewModelRequest(typeof (AreaProfilePageViewModel),
                            new MvxBundle(new Dictionary<string, string>
                            {
                                {"id", id.ToString()},
                                {"collectionName", "Areas"},
                                {"eventsCollectionName", "Events"}
                            }), isFromNotification ? BaseViewModel.ClearBackstackPresentationBundle : new MvxBundle(), new MvxRequestedBy()));
                        return true;
                    }

                    case "Catalog":
                    {
                        presenter.Show(new MvxViewModelRequest(typeof (CatalogItemProfilePageViewModel),
                            new MvxBundle(new Dictionary<string, string>
                            {
                                {"id", id.ToString()},
                                {"collectionName", "Catalog"},
                                {"expertsCollectionNames", "Participants"}
                            }), isFromNotification ? BaseViewModel.ClearBackstackPresentationBundle : new MvxBundle(), new MvxRequestedBy()));
                        return true;
                    }
                }
            }

            {
                // Reached for non-item URLs and for item URLs whose collection had no case above.
                MvxViewModelRequest parsedRequest = ParseUrlViewModelRequest(url);
                if (parsedRequest != null)
                {
                    try
                    {
                        // The request is rebuilt so its presentation bundle reflects
                        // isFromNotification, because the parser always supplies an empty one. An
                        // exception from Show is written to the console and reported as false.
                        presenter.Show(new MvxViewModelRequest(parsedRequest.ViewModelType,
                            new MvxBundle(parsedRequest.ParameterValues), isFromNotification ? BaseViewModel.ClearBackstackPresentationBundle : new MvxBundle(), new MvxRequestedBy()));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Application open uri exception {0}", ex);
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }

        private static MvxViewModelRequest ParseUrlViewModelRequest(string url)
        {
            if (url != null && viewModelUrlRegex.IsMatch(url))
            {
                // Text before the first '?' is the base, and text after the last '?' is the query.
                // For example, ".../ViewModel/A.B?id=5&collectionName=Events" gives base
                // ".../ViewModel/A.B" and query "id=5&collectionName=Events".
                var splittedUrl = url.Split('?');
                var matchBase = regex_base.Match(splittedUrl.First());
                // Type.GetType with a name that has no assembly part looks only in the calling
                // assembly and mscorlib. For any other type it returns null.
                var vm = matchBase.Groups["ViewModel"].Value;
                var pars = new Dictionary<string, string>();
                if (splittedUrl.Length > 1)
                {
                    // "?" is put back in front of the query so the first pair matches the leading
                    // [\?&].
                    var matches = regex_par.Matches("?" + splittedUrl.Last());
                    foreach (Match match in matches)
                    {
                        // Dictionary.Add throws ArgumentException when a name repeats, as in
                        // "?id=1&id=2".
                        pars.Add(match.Groups[1].Value, match.Groups[2].Value);
                    }
                }

                // The presentation bundle is empty here. OpenApplicationUrl replaces it.
                return new MvxViewModelRequest(Type.GetType(vm), new MvxBundle(pars), new MvxBundle(), new MvxRequestedBy());
            }

            return null;
        }

        /// <summary>
        /// eventInfo must not be null. ID and CollectionName are appended as they are, so the
        /// result reads back through ParseUrlViewModelRequest, giving for example
        /// "...EventProfilePageViewModel?id=7&amp;collectionName=Events".
        /// </summary>
        public static string CreateEventUrl(EventInfoViewModel eventInfo)
        {
            var url = new StringBuilder(@"http://apps.eventhub.example/ViewModel/Nortaren.ViewModels.Program.EventProfile.EventProfilePageViewModel?id=");
            url.Append(eventInfo.Item.ID);
            url.Append(@"&collectionName=");
            url.Append(eventInfo.CollectionName);

            return url.ToString();
        }

        public static bool IsCurrentlyOpenedChatUrl(string url)
        {
            var parsedRequest = ParseUrlViewModelRequest(url);

            // Both contactId and contactCollection must be present before either is read.
            if (parsedRequest != null && parsedRequest.ViewModelType == typeof(ConversationViewModel) && parsedRequest.ParameterValues.ContainsKey("contactId") && parsedRequest.ParameterValues.ContainsKey("contactCollection"))
            {
                // long.Parse throws FormatException when contactId is not numeric.
                var urlContactId = long.Parse(parsedRequest.ParameterValues["contactId"]);
                var contactId = MessagesLogic.CurrentlyOpenedConversationContactId;
                // Returns true only when both the numeric id and the collection equal those of the
                // conversation MessagesLogic reports as open.
                if (urlContactId == contactId && contactId != null && parsedRequest.ParameterValues["contactCollection"] == MessagesLogic.CurrentlyOpenedConversationContactCollection)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
