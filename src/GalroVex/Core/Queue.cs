namespace GalroVex.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using GalroVex.Cloud;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// One change waiting to reach the cloud: the IGalroVexCloud method its CloudCall names, called
    /// with CloudParameters. A string reply goes to the response method of the same name.
    /// </summary>
    public class QueueItem
    {
        public CloudCallEnum CloudCall { get; set; }
        public List<object> CloudParameters { get; set; }
        public IGalroVexCloudResponse response { get; set; }
    }

    public interface IConcurrentQueue<T> : IEnumerable<T>
    {
        int Count { get; }
        void Enqueue(T item);
        bool TryPeek(out T item);
        bool TryDequeue(out T item);
    }

    /// <summary>
    /// A thread-safe queue, started from the items a previous run saved.
    /// </summary>
    public class SharedConcurrentQueue<T> : ConcurrentQueue<T>, IConcurrentQueue<T>
    {
        public SharedConcurrentQueue(IEnumerable<T> items)
            : base(items ?? Enumerable.Empty<T>())
        {
        }
    }

    /// <summary>
    /// The upload queue. While started it sends its items to the cloud in order; an item whose
    /// send fails stays first and is tried again. Persist gets the items as JSON whenever they
    /// change.
    /// </summary>
    public class Queue
    {
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        readonly IConcurrentQueue<QueueItem> _items;
        readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        CancellationTokenSource _running;

        public Queue(IConcurrentQueue<QueueItem> items)
        {
            _items = items;
            RetryDelay = TimeSpan.FromSeconds(5);
        }

        public Action<string> Persist { get; set; }

        /// <summary>
        /// How long a failed send waits before it is tried again.
        /// </summary>
        public TimeSpan RetryDelay { get; set; }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Enqueue(QueueItem item)
        {
            _items.Enqueue(item);
            Save();
            _signal.Release();
        }

        public void Start()
        {
            if (_running != null)
                return;
            _running = new CancellationTokenSource();
            var token = _running.Token;
            Task.Run(() => Run(token));
        }

        public void Stop()
        {
            _running?.Cancel();
            _running = null;
        }

        /// <summary>
        /// Items are queued from several threads; one save at a time, each of the items as they are
        /// then, keeps an older list from being saved last.
        /// </summary>
        void Save()
        {
            lock (_items)
                Persist?.Invoke(JsonConvert.SerializeObject(_items.ToList(), JsonSettings));
        }

        async Task Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                QueueItem item;
                if (!_items.TryPeek(out item))
                {
                    await _signal.WaitAsync(TimeSpan.FromSeconds(1));
                    continue;
                }
                try
                {
                    await Send(item);
                    _items.TryDequeue(out item);
                    Save();
                }
                catch (Exception)
                {
                    try
                    {
                        await Task.Delay(RetryDelay, token);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Calls the cloud method named by the item, its parameters converted to the method's
        /// parameter types (a saved queue reads numbers, bytes and objects back loosely).
        /// </summary>
        static async Task Send(QueueItem item)
        {
            var method = typeof(IGalroVexCloud).GetMethod(item.CloudCall.ToString());
            var parameters = method.GetParameters();
            var values = item.CloudParameters ?? new List<object>();
            var arguments = parameters.Select((p, i) => i < values.Count ? Convert(values[i], p.ParameterType) : p.DefaultValue).ToArray();

            var task = (Task)method.Invoke(IoC.Resolve<IGalroVexCloud>(), arguments);
            await task;

            var reply = task is Task<string> text ? text.Result : null;
            if (reply != null && item.response != null)
            {
                var handler = typeof(IGalroVexCloudResponse).GetMethod(item.CloudCall.ToString());
                if (handler != null)
                    await (Task)handler.Invoke(item.response, new object[] { reply });
            }
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return JToken.FromObject(value).ToObject(type);
        }
    }
}
