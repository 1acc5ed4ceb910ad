/*
 * Buffers log lines in memory, and a background thread posts them as JSON to a URL every five
 * seconds. The level methods format a message, prefix a level number and tag, append label text
 * taken from the stream factory, and enqueue a pair of Unix-millisecond timestamp and text. The
 * worker drains that queue into a pending list, keeps the newest 500 entries, and posts them with
 * labels taken fresh from the factory. A failed post keeps the pending list, so those records are
 * sent again on a later pass, and Dispose clears the flag that keeps the loop running.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers;

public class RennodexAuxLogger : IDirectLoggerAux
{
    public class localServerStream
    {
        /// <summary>
        /// Имя приложения
        /// </summary>
        public string? app { get; set; }
        /// <summary>
        /// Адрес хоста
        /// </summary>
        public string host { get; set; }
    }
    
    public class streamBase
    {
        /// <summary>
        /// Имя приложения
        /// </summary>
        public string? app { get; set; }
        /// <summary>
        /// Адрес хоста
        /// </summary>
        public string? host { get; set; }
        /// <summary>
        /// Имя зарегистрированного в логере пользователя
        /// </summary>
        public string? user { get; set; }
        /// <summary>
        /// Идентификатор профиля подключения к прибору
        /// </summary>
        public string? profile { get; set; }
    }

    public class stream:streamBase
    {

    }
    
    public class logEntry
    {
        /// <summary>
        /// Метка потока данных(приложение, профиль пользователя)
        /// </summary>
        public streamBase labels { get; set; }
        /// <summary>
        /// Данные
        /// </summary>
        public object[][] records { get; set; }
    }
    
    public class log
    {
        /// <summary>
        /// Массив полезной нагрузки
        /// </summary>
        public logEntry[] streams { get; set; }
    }
    
    readonly ConcurrentQueue<log> _messageQueue = new();
    readonly string _authUrl;
    private readonly Func<streamBase> _streamFactory;
    readonly Uri _url;
    readonly TimeOutWebClient _client;
    readonly string _ip;
    private readonly Thread _workThread;
    private readonly ConcurrentQueue<object[]> _messages = new ();
    /// <summary>
    /// Caps both the shared queue before draining and the pending list after it, keeping the newest
    /// entries.
    /// </summary>
    const int MaxQueueSize = 500;
    /// <summary>
    /// Cleared by Dispose; the loop checks it once per pass, so the thread may finish one more
    /// sleep and upload before it ends.
    /// </summary>
    bool _isActual = true;

    public RennodexAuxLogger(string url,string authUrl, Func<streamBase> streamFactory)
    {
        _authUrl = authUrl;
        _streamFactory = streamFactory;
        _url = new Uri(url);
        _client = new (3000);
        // The thread starts inside the constructor, so the stream factory is already being called
        // from it.
        _workThread = PanelThreadHelper.StartThread(Work, "RennodexLog upload thread");
    }
    
    void Work()
    {
        var msg = new List<object[]>();
        while (_isActual)
        {
            Thread.Sleep(5000);
            // Wakes every five seconds but skips the upload when nothing is new and nothing is
            // left from a failed attempt.
            if(_messages.Count < 1 && msg.Count < 1)
                continue;

            // Drops the oldest queued messages before draining; producers can keep adding while
            // this runs, so the cap is approximate.
            while (_messages.Count > MaxQueueSize)
                _messages.TryDequeue(out var _);

            while (_messages.TryDequeue(out var item))
                msg.Add(item);
            // For example, 300 records left from a failed upload plus 400 new ones make 700, and
            // the oldest 200 are removed.
            if (msg.Count > MaxQueueSize)
                msg.RemoveRange(0, msg.Count - MaxQueueSize);

            try
            {
                var data = new log { streams = [new logEntry() { labels = _streamFactory.Invoke(), records = msg.ToArray() }] };
                _client.Headers = new ()
                {
                    [HttpRequestHeader.ContentType] = "application/json"
                };
                // Only the single logEntry is serialized, not the log wrapper around it.
                _client.UploadString(_url, "POST", Serializer.JsonSerializeToString(data.streams[0],null));
                // The pending list is cleared only after the post returns; on an exception it is
                // kept for the next pass.
                msg.Clear();
                
            }
            catch (Exception e)
            {
             
            }
        }
    }
    
   
    public void Info(string message, params object[] parameters)
    {
        // string.Format throws before anything is queued if the placeholders do not match the
        // parameters; e.g. Info("x {0}", 5) queues "1[INFO]x 5" followed by the label text.
        SendMessage("1[INFO]" + string.Format(message, parameters));
    }

    void SendMessage(string message)
    {
        // The lock serializes callers that enqueue; the upload thread does not take it.
        lock(_client)
            try
            {
                
                _messages.Enqueue([new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds(), message + " " + GetLabelsForMessage()]);
            }
            catch (Exception e)
            {
               
            }

    }

    string? GetLabelsForMessage()
    {
        var s = _streamFactory.Invoke();
        // Reflects over the runtime type returned by the factory, so properties of derived types
        // are included; app is excluded, and null, empty or non-string values are skipped. With
        // host "h1", user "u1" and no profile, the result is " host=h1 user=u1", giving two spaces
        // after the message.
        var p = s.GetType().GetProperties().Where(p => p.CanRead);
        var ms = "";
        foreach (var pi in p)
        {
            if(pi.Name == nameof(s.app))
                continue;
            
            var value = pi.GetValue(s) as string;
            if (!string.IsNullOrEmpty(value))
            {
                ms += " " + pi.Name + "=" + value;
            }
        }

        return ms;
    }


    public void Error(string message, params object[] parameters)
    {
        SendMessage("3[ERROR]" + string.Format(message, parameters));
    }

    public void Warning(string message, params object[] parameters)
    {
        SendMessage("2[WARNING]" + string.Format(message, parameters));
    }

    public void Debug(string message, params object[] parameters)
    {
        SendMessage("0[DEBUG]" + string.Format(message, parameters));
    }

    public void Direct(string message)
    {
       SendMessage(message);
    }


    public void Dispose()
    {
        _client?.Dispose();
        _isActual = false;
    }
}

/// <summary>
/// WebClient whose timeout, in milliseconds, is applied to each request it creates; the default is
/// 30 seconds.
/// </summary>
public class TimeOutWebClient: WebClient
{
    public int Timeout { get; set; }
    public TimeOutWebClient() : this(30000) { }
    public TimeOutWebClient(int timeout)
    {
        Timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri uri)
    {
        WebRequest webRequest = base.GetWebRequest(uri);
        // The cast assumes an HTTP or HTTPS address.
        webRequest.Timeout = Timeout; ((HttpWebRequest)webRequest).ReadWriteTimeout = Timeout;
        return webRequest;
    }

    /// <summary>
    /// Hides the base method with the same signature and races the download against a delay of
    /// Timeout milliseconds.
    /// </summary>
    public async Task<string?> DownloadStringTaskAsync(Uri address)
    {
        var task = base.DownloadStringTaskAsync(address);

        // Ожидаем завершения либо задачи, либо таймаута
        var completedTask = await Task.WhenAny(task, Task.Delay(Timeout));

        // Если завершился таймаут, отменяем задачу
        if (completedTask != task)
        {
            // After cancellation the awaited task ends in cancellation instead of returning a
            // string.
            CancelAsync();
        }
        
        return await task;
        
    }
}
