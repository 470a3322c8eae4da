using System;

namespace BRALAZA
{
    public class ApiException : Exception
    {
        public ApiException(ApiErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ApiErrorCode Code { get; }
    }
}
