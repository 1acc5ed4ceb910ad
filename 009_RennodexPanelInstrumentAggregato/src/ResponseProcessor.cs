/*
 * Extension that logs a debug message when the server did not answer and, by default, throws when
 * the response is unsuccessful, putting status, response text and web exception in the message;
 * otherwise it returns the same response for chaining.
 */
using Analytic4.DBClient;
using Rennodex.Converter.Logger;
using System;




namespace Rennodex.Panel.Instrument.Aggregator
{
    internal static class ResponseProcessor
    {
        public static Response<T> Process<T>(this Response<T> response, bool throwException = true)
        {
            if (response.NoResponce)
            {
                EventsLogger.Debug("ResponseProcessor", "Сервер " + response.Url + " не отвечает!");
            }
            if (throwException && response.IsSuccessful == false)
            {
                throw new Exception($"{nameof(response.IsSuccessful)} = false; {nameof(response.Status)} = {response.Status}; ResponseString = {response.ResponceString}; {response.WebException}");
            }
            return response;
        }
    }
}
