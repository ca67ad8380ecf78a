/*
 * Base reply for account calls, holding a numeric ReturnCode, message and IP address;
 * AddToWantedListResponse, ItemResponse and UploadFileResponse extend it.
 */
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Account
{
    public class AccountResponse
    {
        [JsonIgnore]
        public ReturnCodeType ReturnCodeInType => System.Enum.IsDefined(typeof(ReturnCodeType), ReturnCode) ? (ReturnCodeType)ReturnCode : ReturnCodeType.Undefined;
        public int ReturnCode { get; set; }
        public string ReturnMessage { get; set; }
        public string IPAddress { get; set; }

        public enum ReturnCodeType
        {
            Success = 0,
            PasswordReset = -25,
            AccountRecovery = -26,
            BlockedMachine = -27,
            InvalidAccountForBetaService = -98,
            Timeout = 14,
            Undefined = int.MinValue
        }
    }
}
