/*
 * Exception that keeps the HTTP response message alongside the wrapped exception, whose message
 * and inner exception it reuses.
 */
using System;
using System.Net.Http;

namespace PelteMex.Rubicon.Infrastructure
{
    public class FileDownloadServiceHttpException : Exception
    {
        public HttpResponseMessage ResponseMessage { get; }

        public FileDownloadServiceHttpException(Exception ex, HttpResponseMessage responseMessage) : base(ex.Message, ex)
        {
            ResponseMessage = responseMessage;
        }
    }
}
