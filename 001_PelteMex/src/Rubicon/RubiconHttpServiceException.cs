/*
 * Wraps an HTTP failure. The message is the response's reason phrase, or else the inner
 * exception's message. Data holds the status code (0 without a response) and, when there is a
 * response, a status/statusText dictionary.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Runtime.Versioning;


namespace PelteMex.Rubicon
{
  public sealed class RubiconHttpServiceException : Exception
  {
    public RubiconHttpServiceException(Exception ex, HttpResponseMessage response)
      : base(response?.ReasonPhrase ?? ex.Message, ex)
    {
      Data.Add("code", (int?)response?.StatusCode ?? 0);
      if (response != null)
      {
        Data.Add("response", new Dictionary<string, object>
        {
          { "status", (int)response.StatusCode },
          { "statusText", response.ReasonPhrase }
        });
      }
    }
  }
}
