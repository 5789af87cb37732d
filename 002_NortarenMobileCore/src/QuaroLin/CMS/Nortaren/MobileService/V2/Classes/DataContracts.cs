/*
 * Plain data shapes for a service exchange: a request carries an AppContext describing the calling
 * app, device, platform, user and language, plus an operation name and a parameter dictionary, and
 * a response carries an operation name, a success flag and a result dictionary.
 */
using System.Collections.Generic;
namespace QuaroLin.CMS.Nortaren.MobileService.V2.Classes
{
    public class AppContext
    {
        public string AppInternalName { get; set; }
        public double AppVersion { get; set; }
        public System.Guid DeviceId { get; set; }
        public string Platform { get; set; }
        public System.Guid UserId { get; set; }
        public string Language { get; set; }
    }

    public class ServiceRequest
    {
        public ServiceRequest()
        {
            // Parameters starts as an empty dictionary, so callers can add entries without a null
            // check.
            Parameters = new Dictionary<string, object>();
        }

        public AppContext AppContext { get; set; }
        public string Operation { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }

    public class ServiceResponse
    {
        public ServiceResponse()
        {
            // A new response reports failure until Success is set to true.
            Success = false;
            Result = new Dictionary<string, object>();
        }

        public string Operation { get; set; }
        public bool Success { get; set; }
        public Dictionary<string, object> Result { get; set; }
    }
}
