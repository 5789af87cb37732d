using System;
using System.Collections.Generic;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;

namespace Nortaren.Mobile.Core.SAL
{
    /// <summary>
    /// Carries the outcome of a service operation to event handlers, taken either from a
    /// ServiceResponse or from a local error message.
    /// </summary>
    public class ServiceOperationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Assigns the response's Result dictionary itself to Result, so both refer to the same
        /// instance.
        /// </summary>
        public ServiceOperationCompletedEventArgs(ServiceResponse serviceResponse)
        {
            this.Success = serviceResponse.Success;
            this.Operation = serviceResponse.Operation;
            this.Result = serviceResponse.Result;
        }

        /// <summary>
        /// Failure path: Operation stays null and Result holds only the message, under the "Error"
        /// key.
        /// </summary>
        public ServiceOperationCompletedEventArgs(string errorMessage)
        {
            this.Success = false;
            this.Result = new Dictionary<string, object>();
            this.Result.Add("Error", errorMessage);
        }

        public String Operation { get; set; }
        public Boolean Success { get; set; }
        public Dictionary<String, Object> Result { get; set; }
    }
}
