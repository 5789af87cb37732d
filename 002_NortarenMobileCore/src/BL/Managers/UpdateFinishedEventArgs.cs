/*
 * Event argument types that report the end of an update. The base type carries a success flag and
 * a database-corruption flag. The collection and conference subclasses add the internal conference
 * name, and for collections also the collection name, and both always pass false for corruption.
 */
using System;

namespace Nortaren.Mobile.Core.BL.Managers
{
    public class UpdateFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// databaseWasCorrupted defaults to false, so callers only pass it when reporting
        /// corruption.
        /// </summary>
        public UpdateFinishedEventArgs(Boolean success, Boolean databaseWasCorrupted=false)
        {
            Success = success;
            DatabaseWasCorrupted = databaseWasCorrupted;
        }

        public Boolean Success { get; set; }
        public bool DatabaseWasCorrupted { get; set; }
    }

    public class UpdateCollectionFinishedEventArgs : UpdateFinishedEventArgs
    {
        public String InternalColletionName;
        public String InternalConferenceName;

        /// <summary>
        /// The arguments are in the order conference name, then collection name, which is the
        /// reverse of the field declaration order.
        /// </summary>
        public UpdateCollectionFinishedEventArgs(String internalConferenceName, String internalColletionName, Boolean success)
            : base(success, false)
        {
            InternalColletionName = internalColletionName;
            InternalConferenceName = internalConferenceName;
        }
    }

    public class UpdateConferenceFinishedEventArgs : UpdateFinishedEventArgs
    {
        public UpdateConferenceFinishedEventArgs(String internalConferenceName, Boolean success)
            : base(success, false)
        {
            InternalConferenceName = internalConferenceName;
        }

        public String InternalConferenceName { get; set; }
    }
}
