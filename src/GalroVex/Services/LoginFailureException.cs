/*
 * Exception that records which kind of login failure happened, given at construction and kept in
 * Failure.
 */
using System;

namespace GalroVex.Services
{
    public class LoginFailureException : Exception
    {
        public enum LoginFailure
        {
            NoInternetConnection,
            InvalidEmailOrPassword
        }

        /// <summary>
        /// No message reaches the base Exception, so the failure kind is carried only by Failure.
        /// </summary>
        public LoginFailureException(LoginFailure failure)
        {
            Failure = failure;
        }

        public LoginFailure Failure { get; set; }
    }
}
