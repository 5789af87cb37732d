/*
 * Sends named operations to one backend URL as POST bodies. Each public method builds an
 * AppContext (app, device, platform, user, version, language) and a parameter dictionary, then
 * hands both to one of two transports. GetResponseAsync serializes a ServiceRequest with
 * SerializerHelper.Serializer, awaits the reply and returns the deserialized ServiceResponse, so
 * both results and exceptions reach the awaiting caller. SendRequestAsync returns at once: it
 * hands its own request to GetRequestStreamCallback, which writes it, and
 * GetResponseCallback reads the reply. On that path, success and failure come back only through
 * the OperationCompleted event. Most operations scope themselves to
 * SettingManager.CurrentConferenceInternalName, read at call time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using AppContext = QuaroLin.CMS.Nortaren.MobileService.V2.Classes.AppContext;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.Mobile.Core.SAL
{
    public class ServiceClient
    {
        /// <summary>
        /// Raised for every request that goes through SendRequestAsync, either with the
        /// deserialized ServiceResponse from GetResponseCallback or with an error message from
        /// NotifyError. The Task-returning methods never raise it. It fires on the thread that runs
        /// the web request callback, so handlers that touch the UI must marshal back themselves.
        /// </summary>
        public event EventHandler<ServiceOperationCompletedEventArgs> OperationCompleted;
        /// <summary>
        /// Floor for the date sent by GetChatHistoryUpdate; any earlier value, such as
        /// default(DateTime), is replaced by 1900-01-01.
        /// </summary>
        private static readonly DateTime sqlMinDateTime = new DateTime(1900, 1, 1); 
        
        /// <summary>
        /// Uses the no-user context, so the request goes out without the stored MobileUserId and
        /// with an empty parameter set. The new id arrives only through OperationCompleted, and
        /// nothing in this class stores it.
        /// </summary>
        public void GetNewUserIdAsync()
        {
            AppContext appContext = GenerateNoUserAppContext();
            SendRequestAsync("GetNewUserId", appContext, new Dictionary<string, object>());
        }

        /// <summary>
        /// Takes the conference name as an argument instead of reading SettingManager, so a caller
        /// can fetch changes for any conference. A null latestUpdateTime is sent as null and is not
        /// clamped the way GetChatHistoryUpdate clamps its date.
        /// </summary>
        public Task<ServiceResponse> GetCollectionChangesAsync(string conferenceInternalName, string collectionInternalName,
            DateTime? latestUpdateTime)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = conferenceInternalName;
            parameters["CollectionInternalName"] = collectionInternalName;
            parameters["LastUpdateDate"] = latestUpdateTime;
            return GetResponseAsync("GetCollectionChanges", appContext, parameters);
        }

        /// <summary>
        /// A null lastUpdateDate is passed through unchanged. Network failures fault the returned
        /// Task instead of raising OperationCompleted.
        /// </summary>
        public Task<ServiceResponse> GetAppManifestAsync(DateTime? lastUpdateDate)
        {
            var appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["LastUpdateDate"] = lastUpdateDate;
            return GetResponseAsync("GetAppManifest", appContext, parameters);
        }

        /// <summary>
        /// itemId goes out as a long and rateValue as a double; the conference is always the
        /// current one from SettingManager.
        /// </summary>
        public Task<ServiceResponse> SetUserVoteAsync(string collectionInternalName, long itemId, double rateValue)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["CollectionInternalName"] = collectionInternalName;
            parameters["ItemId"] = itemId;
            parameters["RateValue"] = rateValue;
            return GetResponseAsync("SetUserVote", appContext, parameters);
        }

        /// <summary>
        /// Returns before anything is sent; the outcome, including any error, arrives only via
        /// OperationCompleted.
        /// </summary>
        public void SendParticipantMessageAsync(long participantId, string senderName, string senderEmail, string messageText)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["ParticipantId"] = participantId;
            parameters["SenderName"] = senderName;
            parameters["SenderEmail"] = senderEmail;
            parameters["MessageText"] = messageText;
            SendRequestAsync("PostParticipantMessage", appContext, parameters);
        }

        /// <summary>
        /// imageData is placed in the parameters as-is, so the whole array is serialized inline in
        /// the request body; a null array is passed through too.
        /// </summary>
        public void SendNewsMessageAsync(string senderName, string messageText, string collectionName, byte[] imageData)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["CollectionInternalName"] = collectionName;
            parameters["SenderName"] = senderName;
            parameters["MessageText"] = messageText;
            parameters["ImageData"] = imageData;
            
            SendRequestAsync("PostNewsMessage", appContext, parameters);
        }

        /// <summary>
        /// Uses the generic PostCollectionItem operation: contentType selects the item type, and
        /// the sender details travel in a nested Fields dictionary rather than as top-level keys as
        /// in PostParticipantMessage.
        /// </summary>
        public void SendQuestionAsync(string collectionName, string contentType, string senderEmail, string senderName, string messageText)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["CollectionInternalName"] = collectionName;
            parameters["Type"] = contentType;
            parameters["Fields"] = new Dictionary<string, object>
                {
                    {"SenderName", senderName},
                    {"SenderEmail", senderEmail},
                    {"MessageText", messageText}
                };

            SendRequestAsync("PostCollectionItem", appContext, parameters);
        }

        public async Task<ServiceResponse> GetChatHistoryUpdate(DateTime lastUpdateDate)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            // If the caller passes DateTime.MinValue, it is not later than 1900-01-01, so the
            // floor is sent instead; any later date passes unchanged.
            parameters["LastUpdateDate"] = lastUpdateDate > sqlMinDateTime ? lastUpdateDate : sqlMinDateTime;

            return await GetResponseAsync("GetHistoryUpdate", appContext, parameters);
        }

        /// <summary>
        /// The capacity is only a sizing hint; adding UserName can make a third entry and the
        /// dictionary grows. Example: LoginAsync("1234") sends Code and ConferenceInternalName,
        /// while LoginAsync("1234", "user1", true) sends Code and UserName with no conference name.
        /// </summary>
        public void LoginAsync(string pass, string userName = null, bool singleAuthorisation = false)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>(singleAuthorisation ? 1 : 2)
				{
					{"Code", pass}
				};
            if (!singleAuthorisation)
		    {
				parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
		    }
            if (!string.IsNullOrEmpty(userName))
            {
                parameters["UserName"] = userName;
            }
            
            SendRequestAsync("Login", appContext, parameters);
        }

        /// <summary>
        /// Builds exactly the same parameters as LoginAsync but returns the response to the
        /// awaiting caller instead of raising OperationCompleted, so the two parameter sets must be
        /// changed together.
        /// </summary>
        public async Task<ServiceResponse> LoginAwaitable(string pass, string userName = null, bool singleAuthorisation = false)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>(singleAuthorisation ? 1 : 2)
            {
                {"Code", pass}
            };
            if (!singleAuthorisation)
            {
                parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            }
            if (!string.IsNullOrEmpty(userName))
            {
                parameters["UserName"] = userName;
            }

            return await GetResponseAsync("Login", appContext, parameters);
        }

        /// <summary>
        /// The id goes under the key "userId", lower-case unlike every other key in this class, and
        /// it is a long while the AppContext carries the user as a Guid.
        /// </summary>
        public void LogoutAsync(long userId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>(2)
				{
                    {"ConferenceInternalName", SettingManager.CurrentConferenceInternalName},
					{"userId", userId}
				};
		    
            SendRequestAsync("Logout", appContext, parameters);
        }

        /// <summary>
        /// The caller's list reference itself goes into the parameters and is only serialized once
        /// the request stream opens inside GetResponseAsync.
        /// </summary>
        public async Task<ServiceResponse> GetCompatibilityWithParticipantsAsync(List<long> participantsIds)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["Participants"] = participantsIds;

            return await GetResponseAsync("GetCompatibilityWithParticipants", appContext, parameters);
        }

        /// <summary>
        /// The token is sent together with the current conference name, so each subscription is
        /// made for one conference.
        /// </summary>
        public void SubscribeForPushes(string devicePushToken)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["DevicePushToken"] = devicePushToken;
            SendRequestAsync("SubscribeForPushes", appContext, parameters);
        }

        /// <summary>
        /// Sends only the conference name; the device and user travel in the AppContext.
        /// </summary>
        public void UnsubscribeForPushes()
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            SendRequestAsync("UnsubscribeForPushes", appContext, parameters);
        }

        public async Task<ServiceResponse> GetAppointments()
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            return await GetResponseAsync("GetAppointments", appContext, parameters);
        }

        /// <summary>
        /// This method and the appointment methods below all await GetResponseAsync, so failures
        /// surface as exceptions in the caller, not through OperationCompleted.
        /// </summary>
        public async Task<ServiceResponse> GetAvailableAreas(DateTime date, long participantId, string participantCollection)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["Date"] = date;
            parameters["ParticipantId"] = participantId;
            parameters["ParticipantCollection"] = participantCollection;
            return await GetResponseAsync("GetAvailableAreas", appContext, parameters);
        }

        /// <summary>
        /// startDateTime and duration are sent unchanged without validation, so a zero or negative
        /// duration reaches the server as given.
        /// </summary>
        public async Task<ServiceResponse> MakeAppointment(long participantId, string participantCollection, string description,
            DateTime startDateTime, int duration, long areaId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["ParticipantId"] = participantId;
            parameters["ParticipantCollection"] = participantCollection;
            parameters["Description"] = description;
            parameters["StartDateTime"] = startDateTime;
            parameters["Duration"] = duration;
            parameters["AreaId"] = areaId;
            return await GetResponseAsync("MakeAppointment", appContext, parameters);
        }

        /// <summary>
        /// Accept, cancel and decline differ only in the operation name; each sends the appointment
        /// id with the current conference.
        /// </summary>
        public async Task<ServiceResponse> AcceptAppointment(long appointmentId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["AppointmentId"] = appointmentId;
            return await GetResponseAsync("AcceptAppointment", appContext, parameters);
        }

        public async Task<ServiceResponse> CancelAppointment(long appointmentId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["AppointmentId"] = appointmentId;
            return await GetResponseAsync("CancelAppointment", appContext, parameters);
        }

        public async Task<ServiceResponse> DeclineAppointment(long appointmentId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["AppointmentId"] = appointmentId;
            return await GetResponseAsync("DeclineAppointment", appContext, parameters);
        }

        public void PostEventComment(long eventId, string senderName, string senderEmail, string messageText)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ConferenceInternalName"] = SettingManager.CurrentConferenceInternalName;
            parameters["EventId"] = eventId;
            // The L suffix boxes the value as long, the same type SetUserVoteAsync sends for
            // ItemId; a plain 0 would be boxed as int.
            parameters["ItemId"] = 0L;
            parameters["SenderName"] = senderName;
            parameters["SenderEmail"] = senderEmail;
            parameters["MessageText"] = messageText;
            SendRequestAsync("PostEventComment", appContext, parameters);
        }

        /// <summary>
        /// Sends the obsolete user's Guid while the AppContext still carries the current
        /// MobileUserId; no conference name is included.
        /// </summary>
        public void RemoveObsoleteUser(Guid userId)
        {
            AppContext appContext = GenerateDefaultAppContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ObsoleteUserId"] = userId;
            SendRequestAsync("RemoveObsoleteUser", appContext, parameters);
        }

        /// <summary>
        /// Returns collection of votes counts by item ID key 
        /// </summary>
        public async Task<Dictionary<long, int>> GetRatingVotesCountsAsync(string collectionName, List<long> itemsIds)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>(3)
				{
					{"ConferenceInternalName", SettingManager.CurrentConferenceInternalName},
					{"CollectionInternalName", collectionName},
					{"ItemsIds", itemsIds}
				};

            // A network failure surfaces as an exception from this await, and a reply with Success
            // false becomes an ApplicationException. The cast throws InvalidCastException if
            // VotesCounts holds another type.
            ServiceResponse response = await GetResponseAsync("GetRatingVotesCounts", GenerateDefaultAppContext(), parameters);
            
            if (response.Success)
            {
                return (Dictionary<long, int>)response.Result["VotesCounts"];
            }
            else
                throw new ApplicationException("Service response was unsuccessful.");
        }

        public async Task<int> GetRatingVotesCountAsync(string collectionName, long itemId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>(3)
				{
					{"ConferenceInternalName", SettingManager.CurrentConferenceInternalName},
					{"CollectionInternalName", collectionName},
					{"ItemId", itemId}
				};

            ServiceResponse response = await GetResponseAsync("GetRatingVotesCount", GenerateDefaultAppContext(), parameters);

            if (response.Success)
            {
                // If the stored value is boxed, this unboxing cast needs exactly an int; a boxed
                // long would throw InvalidCastException.
                return (int) response.Result["VotesCount"];
            }
            else
                throw new ApplicationException("Service response was unsuccessful.");

        }

        /// <summary>
        /// There is no try/catch, so WebException, including the one HttpWebRequest throws for an
        /// error status code, and any serializer exception fault the returned Task.
        /// </summary>
        private async Task<ServiceResponse> GetResponseAsync(string operation, AppContext appContext, Dictionary<string, object> parameters)
        {
            var request = (HttpWebRequest) WebRequest.Create(CoreConstants.ServiceUrl);
            request.Method = "POST";

            Stream postStream = await request.GetRequestStreamAsync();

            SerializerHelper.Serializer.Serialize(new ServiceRequest()
            {
                AppContext = appContext,
                Operation = operation,
                Parameters = parameters
            }, postStream);

            // HttpWebRequest sends the body only once the request stream is closed, so this Close
            // must come before GetResponseAsync.
            postStream.Close();

            HttpWebResponse httpWebResponse = (HttpWebResponse) await request.GetResponseAsync();

            Stream streamResponse = httpWebResponse.GetResponseStream();

            MemoryStream responseStream = new MemoryStream();
            // The reply is buffered fully in memory and then rewound, because CopyToAsync leaves
            // the position at the end and the deserializer would otherwise start there.
            await streamResponse.CopyToAsync(responseStream);

            streamResponse.Close();

            responseStream.Position = 0;

            // `as` yields null when the payload is not a ServiceResponse; callers that then read
            // Success throw NullReferenceException.
            return SerializerHelper.Serializer.Deserialize(responseStream) as ServiceResponse;
        }

        /// <summary>
        /// Records, for each BeginGetResponse result, whether GetResponseCallback has finished;
        /// GetRequestStreamCallback reads the flag after its sleep.
        /// </summary>
        private Dictionary<IAsyncResult, bool> requestCompleted = new Dictionary<IAsyncResult, bool>(); 

        [Obsolete("Use GetResponseAsync method instead.")]
        private void SendRequestAsync(string operation, AppContext appContext, Dictionary<string, object> parameters)
        {
            try
            {
                // Handed to GetRequestStreamCallback with the callback, because AsyncState carries
                // the HttpWebRequest; each call's stream gets that call's request.
                var requestData = new ServiceRequest()
                {
                    AppContext = appContext,
                    Operation = operation,
                    Parameters = parameters
                };
                var request = (HttpWebRequest) WebRequest.Create(CoreConstants.ServiceUrl);
                request.Method = "POST";
                // Returns immediately, and the body is written in GetRequestStreamCallback. Only
                // exceptions thrown synchronously here are caught, and their Message becomes the
                // error text.
                request.BeginGetRequestStream(asyncResult => GetRequestStreamCallback(asyncResult, requestData), request);
            }
            catch (Exception e)
            {
                NotifyError(e.Message);
            }
        }

		private void GetRequestStreamCallback(IAsyncResult asynchronousResult, ServiceRequest requestData)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
				
				// EndGetRequestStream rethrows a connection failure. The catch below turns it into
				// the generic message, because NotifyError(null) drops the exception text.
				Stream postStream = request.EndGetRequestStream(asynchronousResult);
			    
                SerializerHelper.Serializer.Serialize(requestData, postStream);
                
				postStream.Close();

                IAsyncResult result = request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
                // Marked pending before the wait; GetResponseCallback sets the flag to true in its
                // finally, whether it succeeded or failed.
                requestCompleted[result] = false;

                // Blocks this callback thread for a fixed 60 seconds, whenever the response
                // arrives, and only then checks completion. If the response has not completed or
                // its callback has not finished, the thrown exception is caught below and reported
                // as the generic connection error.
                Thread.Sleep(60000);

                if (!result.IsCompleted || !requestCompleted[result])
                    throw new Exception("timeout");
            }
            catch
			{
				NotifyError(null);
			}
		}

		private void GetResponseCallback(IAsyncResult asynchronousResult)
		{
            try
			{
			    HttpWebRequest request = (HttpWebRequest) asynchronousResult.AsyncState;

			    // EndGetResponse throws WebException for error status codes as well as for
			    // transport failures; both land in the catch and raise the generic message.
			    HttpWebResponse httpWebResponse = (HttpWebResponse) request.EndGetResponse(asynchronousResult);

			    Stream streamResponse = httpWebResponse.GetResponseStream();

			    MemoryStream responseStream = new MemoryStream();
			    // The copy is synchronous because this callback is not async; the buffer is
			    // rewound below for the same reason as in GetResponseAsync.
			    streamResponse.CopyTo(responseStream);

			    streamResponse.Close();

			    responseStream.Position = 0;

				ServiceResponse responseData = SerializerHelper.Serializer.Deserialize(responseStream) as ServiceResponse;

				// Raised with whatever Deserialize produced, which is null if the payload was not
				// a ServiceResponse.
				if (OperationCompleted != null)
				{
					OperationCompleted(this, new ServiceOperationCompletedEventArgs(responseData));
				}
			}
			catch
			{
				NotifyError(null);
			}
            finally
            {
                // Runs after both success and failure, so the sleeping GetRequestStreamCallback
                // sees the request as finished either way.
                requestCompleted[asynchronousResult] = true;
            }
		}

        /// <summary>
        /// Null or empty text is replaced with the user-facing default, so both callbacks, which
        /// pass null, show that message; SendRequestAsync passes the exception Message instead.
        /// </summary>
        private void NotifyError(string errorString = null)
        {
            if (string.IsNullOrEmpty(errorString))
            {
                errorString = "Sorry, we couldn't connect to our server. Please confirm you have an internet connection and try again in a moment.";
            }

            if(OperationCompleted != null){
                OperationCompleted(this, new ServiceOperationCompletedEventArgs(errorString));
            }
        }

        /// <summary>
        /// Built fresh on every call, so changes to SettingManager values such as MobileUserId or
        /// SelectedLanguage apply to the next request without recreating this client.
        /// </summary>
        private AppContext GenerateDefaultAppContext()
        {
            return new AppContext()
            {
                AppInternalName = CoreConstants.AppInternalName,
                DeviceId = SettingManager.DeviceId,
                Platform = "Android",
                UserId = SettingManager.MobileUserId,
                AppVersion = CoreConstants.AppVersion,
                Language = SettingManager.SelectedLanguage
            };
        }

        /// <summary>
        /// Same as GenerateDefaultAppContext except that UserId is Guid.Empty instead of the stored
        /// MobileUserId; only GetNewUserIdAsync uses it.
        /// </summary>
        private AppContext GenerateNoUserAppContext()
        {
            return new AppContext()
            {
                AppInternalName = CoreConstants.AppInternalName,
                DeviceId = SettingManager.DeviceId,
                Platform = "Android",
                UserId = Guid.Empty,
                AppVersion = CoreConstants.AppVersion,
                Language = SettingManager.SelectedLanguage
            };
        }
    }
}
