/*
 * Turns a failed API response into one exception type that carries a typed error code, a message,
 * an optional upgrade link and facts read from the HTTP response. FromJsonString parses the error
 * body with Json.NET and maps its code string through ParseExceptionCode. It then chooses the
 * message, reads the detail object and calls the constructor, which takes the status code and the
 * idempotent_replayed header from the response. An empty body, or a code string the switch does
 * not list, yields Unknown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Exceptions    
{    
    /// <summary>
    /// Sealed, so API errors are told apart by Code, Detail, statusCode and idempotentReplay rather
    /// than by subtype.
    /// </summary>
    public sealed class APIException : Exception    
    {
        /// <summary>
        /// Every member has an explicit number, so inserting or reordering members keeps the
        /// numbers of the others; Unknown is 0, the default value of this type. ParseExceptionCode
        /// never returns OfflineUnavailable, so that value reaches an instance only through the
        /// constructor.
        /// </summary>
        public enum ExceptionCode
        {
            Unknown = 0,
            InvalidCredentials = 1,
            ObsoleteClientVersion = 2,
            MissingDomain = 3,
            MissingAPIKey = 4,
            InvalidAPIKey = 5,
            APIKeyPermissionDenied = 6,
            InvalidSignature = 7,
            AuthorizationRequired = 8,
            AuthtokenNotFound = 9,
            EmployeeCreateError = 10,
            GroupNotFound = 11,
            EmployeeNotFound = 12,
            EmployeeNotActive = 13,
            JobNotFound = 14,
            JobCreateError = 15,
            PayrollItemCreateError = 16,
            PayrollItemNotFound = 17,
            PayrollItemRuleCreateError = 18,
            ServiceItemCreateError = 19,
            ServiceItemNotFound = 20,
            ServiceItemRuleCreateError = 21,
            LocaidCarrierNotSupported = 22,
            UpdateLocationError = 23,
            InvalidParameters = 24,
            ParameterValidationFailure = 25,
            Conflict = 26,
            PermissionDenied = 27,
            CustomerMismatch = 28,
            SignatureCreateError = 29,
            AlreadyClockedIn = 30,
            AlreadyClockedOut = 31,
            AccessControlRuleError = 32,
            AccessControlIPBlocked = 33,
            JobRuleNotFound = 34,
            TimeConflict = 35,
            ClockEventOutOfDate = 36,
            LockTimeout = 37,
            InvalidContent = 38,
            OfflineUnavailable = 39,
            FailedCallingProcedure = 40,
        }

        /// <summary>
        /// Holds extra data from the body's detail object; FromJsonString creates one only when
        /// detail.upgradeURL is a JSON string, otherwise Detail stays null.
        /// </summary>
        public class DetailClass
        {      
            public string UpgradeURL { get; set; }
        }
        /// <summary>
        /// Set only when the constructor gets a response; otherwise it keeps the default value
        /// (HttpStatusCode)0.
        /// </summary>
        public HttpStatusCode statusCode { get; set; }


        /// <summary>
        /// True only when the response carries an idempotent_replayed header whose first value
        /// equals "true" exactly; the test is case-sensitive, so "True" leaves it false.
        /// </summary>
        public bool idempotentReplay { get; set; }


        public ExceptionCode Code { get; }

        public DetailClass Detail { get; }

        /// <summary>
        /// The response is optional, so the exception can be raised without an HTTP call; in that
        /// case statusCode and idempotentReplay keep their defaults.
        /// </summary>
        public APIException(ExceptionCode code, string message, DetailClass detail = null, HttpResponseMessage response = null) : base(message)        
        {
            Code = code;
            Detail = detail;

            if(response != null)
            {
                statusCode = response.StatusCode;

                // Contains is tested first because HttpHeaders.GetValues throws when the header is
                // absent; only the first value is compared.
                if(response.Headers.Contains("idempotent_replayed") && response.Headers.GetValues("idempotent_replayed").First() == "true")
                {
                    idempotentReplay = true;
                }
            }

        }

        /// <summary>
        /// Builds the exception from an error body and its response. Example:
        /// {"code":"GroupNotFoundError","message":"m"} gives Code GroupNotFound and message m,
        /// while a null or empty body gives Unknown and the fallback message.
        /// </summary>
        public static APIException FromJsonString(string jsonString, HttpResponseMessage response)
        {
            ExceptionCode code = ExceptionCode.Unknown;
            string msg = "An unknown error has occurred";
            DetailClass dtl = null;

            // JObject.Parse throws on empty text, so a null or empty body skips parsing and keeps
            // the defaults above.
            if (!string.IsNullOrEmpty(jsonString))
            {
                // Text that is not a JSON object makes JObject.Parse throw a Json.NET exception,
                // which propagates from this method in place of an APIException.
                var jsonObj = JObject.Parse(jsonString);

                // A missing code key gives null, which matches no case and maps to Unknown.
                code = ParseExceptionCode(jsonObj.Value<string>("code"));

                // userFriendlyMessage wins whenever the key exists, even with a JSON null value,
                // which then gives a null message; with neither key present the message is null as
                // well.
                if (jsonObj["userFriendlyMessage"] != null)
                    msg = jsonObj.Value<string>("userFriendlyMessage");
                else
                    msg = jsonObj.Value<string>("message");


                JToken detail = jsonObj["detail"];
                // Each test guards the next: detail must be an object before it is indexed, and
                // upgradeURL must be a string before it is read; any other shape leaves dtl null.
                if(detail != null && detail.Type == JTokenType.Object && detail["upgradeURL"] != null && detail["upgradeURL"].Type == JTokenType.String)
                {
                    dtl = new DetailClass();
                    dtl.UpgradeURL = detail.Value<string>("upgradeURL");

                }
            }

            return new APIException(code, msg, dtl, response);            
        }

        /// <summary>
        /// Matches the server's code string exactly and case-sensitively. Several wire names carry
        /// an Error suffix that the enum member drops, so "LockTimeoutError" maps to LockTimeout
        /// while "LockTimeout" falls through to Unknown, as do null and any unlisted string.
        /// </summary>
        private static ExceptionCode ParseExceptionCode(string val)
        {
            var ret = ExceptionCode.Unknown;

            switch (val)
            {
                //generic errors
                case "InvalidCredentials":
                    ret = ExceptionCode.InvalidCredentials;
                    break;
                case "ObsoleteClientVersionError":
                    ret = ExceptionCode.ObsoleteClientVersion;
                    break;
                case "MissingDomainError":
                    ret = ExceptionCode.MissingDomain;
                    break;
                case "MissingAPIKeyError":
                    ret = ExceptionCode.MissingAPIKey;
                    break;
                case "InvalidAPIKeyError":
                    ret = ExceptionCode.InvalidAPIKey;
                    break;
                case "APIKeyPermissionDenied":
                    ret = ExceptionCode.APIKeyPermissionDenied;
                    break;
                case "InvalidSignatureError":
                    ret = ExceptionCode.InvalidSignature;
                    break;
                case "AuthorizationRequired":
                    ret = ExceptionCode.AuthorizationRequired;
                    break;
                case "AuthtokenNotFound":
                    ret = ExceptionCode.AuthtokenNotFound;
                    break;
                case "EmployeeCreateError":
                    ret = ExceptionCode.EmployeeCreateError;
                    break;
                case "GroupNotFoundError":
                    ret = ExceptionCode.GroupNotFound;
                    break;
                case "EmployeeNotFoundError":
                    ret = ExceptionCode.EmployeeNotFound;
                    break;
                case "EmployeeNotActive":
                    ret = ExceptionCode.EmployeeNotActive;
                    break;
                case "JobNotFound":
                    ret = ExceptionCode.JobNotFound;
                    break;
                case "JobCreateError":
                    ret = ExceptionCode.JobCreateError;
                    break;
                case "PayrollItemCreateError":
                    ret = ExceptionCode.PayrollItemCreateError;
                    break;
                case "PayrollItemNotFoundError":
                    ret = ExceptionCode.PayrollItemNotFound;
                    break;
                case "PayrollItemRuleCreateError":
                    ret = ExceptionCode.PayrollItemRuleCreateError;
                    break;
                case "ServiceItemCreateError":
                    ret = ExceptionCode.ServiceItemCreateError;
                    break;
                case "ServiceItemNotFoundError":
                    ret = ExceptionCode.ServiceItemNotFound;
                    break;
                case "ServiceItemRuleCreateError":
                    ret = ExceptionCode.ServiceItemRuleCreateError;
                    break;
                case "LocaidCarrierNotSupportedError":
                    ret = ExceptionCode.LocaidCarrierNotSupported;
                    break;
                case "UpdateLocationError":
                    ret = ExceptionCode.UpdateLocationError;
                    break;
                case "InvalidParameters":
                    ret = ExceptionCode.InvalidParameters;
                    break;
                case "ParameterValidationFailure":
                    ret = ExceptionCode.ParameterValidationFailure;
                    break;
                case "ConflictError":
                    ret = ExceptionCode.Conflict;
                    break;
                case "PermissionDenied":
                    ret = ExceptionCode.PermissionDenied;
                    break;
                case "CustomerMismatchError":
                    ret = ExceptionCode.CustomerMismatch;
                    break;
                case "SignatureCreateError":
                    ret = ExceptionCode.SignatureCreateError;
                    break;
                case "AlreadyClockedInError":
                    ret = ExceptionCode.AlreadyClockedIn;
                    break;
                case "AlreadyClockedOutError":
                    ret = ExceptionCode.AlreadyClockedOut;
                    break;
                case "AccessControlRuleError":
                    ret = ExceptionCode.AccessControlRuleError;
                    break;
                case "AccessControlIPBlocked":
                    ret = ExceptionCode.AccessControlIPBlocked;
                    break;
                case "JobRuleNotFound":
                    ret = ExceptionCode.JobRuleNotFound;
                    break;
                case "TimeConflict":
                    ret = ExceptionCode.TimeConflict;
                    break;
                case "ClockEventOutOfDate":
                    ret = ExceptionCode.ClockEventOutOfDate;
                    break;
                case "LockTimeoutError":
                    ret = ExceptionCode.LockTimeout;
                    break;
                case "InvalidContent":
                    ret = ExceptionCode.InvalidContent;
                    break;
                case "FailedCallingProcedure":
                    ret = ExceptionCode.FailedCallingProcedure;
                    break;
            }

            return ret;
        }
    }
}
