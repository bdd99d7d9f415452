/*
 * Turns an exception raised for a request into an HTTP response message.
 */
using System;
using System.Net.Http;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface IExceptionHandlingService
  {
    HttpResponseMessage HandleException(HttpRequestMessage request, Exception ex);
  }
}
