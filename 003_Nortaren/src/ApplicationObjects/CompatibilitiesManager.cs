/*
 * Fetches compatibility scores for a list of participant IDs from the remote service and writes
 * each score into the matching cached participant's Compatibility field. Internet activity is
 * reported as started before the request and as ended after it. UpdateCompatibilitiesFinished is
 * raised whether the request succeeded, reported failure or threw.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Cirrious.CrossCore;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;

namespace Nortaren.ApplicationObjects
{
	public class CompatibilitiesManager : MvxNavigatingObject
	{
		public event EventHandler UpdateCompatibilitiesFinished = (param0, param1) => { };

        public async void UpdateCompatibilitiesAsync (List<long> participants = null)
        {
            // A null or empty list is replaced with a new empty list, so the request is always
            // sent with a list.
            if (participants == null || participants.Count == 0)
            {
                participants = new List<long>();
            }

            var client = new ServiceClient ();
            Mvx.Resolve<IInternetActivityReporter> ().AddInternetActivity ();
            try
            {
                var taskResult = await client.GetCompatibilityWithParticipantsAsync (participants);
                if (taskResult.Success)
                {
                    // The result is read as a dictionary whose Compatibilities and Participants
                    // lists are parallel by index: the score at index 2 belongs to the participant
                    // ID at index 2.
                    var list = (List<double>) ((Dictionary<string, object>) taskResult.Result)["Compatibilities"];
                    var localParticipants = (List<long>) ((Dictionary<string, object>) taskResult.Result)["Participants"];
                    for (int i = 0; i < localParticipants.Count; i++) 
                    {
                        BusinessEntityBase part = DataManager.GetItem (localParticipants[i], "Participants");
                        // Participants missing from the local cache, or lacking a Compatibility
                        // field, are skipped without error.
                        if (part != null && part.Fields.Contains("Compatibility"))
                        {
                            part.Fields["Compatibility"].Value = list[i];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached after success, failure or a swallowed exception, so the activity added
            // before the request is removed in each case.
            Mvx.Resolve<IInternetActivityReporter> ().RemoveInternetActivity ();
            UpdateCompatibilitiesFinished (this, EventArgs.Empty);
        }
    }
}
