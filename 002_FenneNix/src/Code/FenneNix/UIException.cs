/*
 * An exception whose Message is either the text passed to the constructor or, when the exception
 * is built from an error code, a string from ValidationErrors chosen by that code. The lookup runs
 * each time Message is read, and any code without a case falls back to UnknowError.
 */
using FenneNix.Resources;
using System;

namespace FenneNix
{
    public class UIException : Exception
    {
        /// <summary>
        /// Null means the error-code constructor was used, so Message looks the text up.
        /// </summary>
        private string _message = null;
        public UIException(ErrorCodeEnum errorCode)
        {
            ErrorCode = errorCode;
        }

        public UIException(string message)
        {
            _message = message;
        }

        /// <summary>
        /// With the string constructor, ErrorCode stays at the enum's default value, and Message
        /// ignores it.
        /// </summary>
        public ErrorCodeEnum ErrorCode { get; set; }
        public override string Message
        {
            get
            {
                if(_message == null)
                    return GetMessage();
                return _message;
            }
        }

        private string GetMessage()
        {
            switch (ErrorCode)
            {
                case ErrorCodeEnum.AuthenticationRequired:
                    return ValidationErrors.LoginRequired;
                case ErrorCodeEnum.LicenseExpired:
                    return ValidationErrors.LicenseKeyExpired;
                case ErrorCodeEnum.TrialExpired:
                    return ValidationErrors.TrialExpired;
                case ErrorCodeEnum.InsufficientInventory:
                    return ValidationErrors.InsufficientInventory;
                case ErrorCodeEnum.ManualEntryRequired:
                    return ValidationErrors.ManualEntryRequired;
                case ErrorCodeEnum.NoQtyForValuation:
                    return ValidationErrors.NoValueAdjTargets;
                default:
                    return ValidationErrors.UnknowError;
            }
        }
    }
}
