/*
 * Exercises the upload Queue directly: order after a restart and failed sends, a stopped queue,
 * concurrent enqueues, and routing a photo reply. A Queue wraps a SharedConcurrentQueue and calls
 * Persist with its serialized items. Restarted rebuilds a queue from that string, the way a
 * relaunch would. Start and Stop control the sending, and Count tells what is still waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Core;
using GalroVex.Models.Server;
using GalroVex.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace GalroVex.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// TypeNameHandling.Auto keeps the DTO types of the object-typed CloudParameters through
        /// the JSON round trip.
        /// </summary>
        static readonly JsonSerializerSettings Saved = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// The short 100 ms retry delay lets a failed send be retried several times within a test.
        /// </summary>
        static Queue Restarted(string persisted)
        {
            return new Queue(new SharedConcurrentQueue<QueueItem>(JsonConvert.DeserializeObject<List<QueueItem>>(persisted, Saved))) { RetryDelay = TimeSpan.FromMilliseconds(100) };
        }

        [Fact]
        public async Task ItemsReachTheCloudInOrderAfterARestartAndAFailedSend()
        {
            await TestApp.InitAsync();
            string persisted = null;
            // Persist captures every save, so the last value is what a restart would load.
            var queue = new Queue(new SharedConcurrentQueue<QueueItem>(null)) { Persist = x => persisted = x };
            var noteId = Guid.NewGuid().ToString("N");
            var taskId = Guid.NewGuid().ToString("N");
            queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddJobNoteAsync, CloudParameters = new List<object> { "J-106", new NoteDTO { ID = noteId, Text = "first" } } });
            // The update relies on the note added just before, so it only succeeds if order is
            // kept.
            queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.UpdateJobNoteAsync, CloudParameters = new List<object> { "J-106", noteId, new NoteDTO { ID = noteId, Text = "second" } } });
            queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddJobTaskAsync, CloudParameters = new List<object> { "J-106", JsonConvert.SerializeObject(new { id = taskId, description = "Edge the walk" }) } });
            queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object> { new TimeEntryDTO { UserId = 5, CompanyId = 1, Type = "CIN", TimeStamp = DateTime.UtcNow } } });

            // Nothing from the first queue is sent; the restarted copy holds all four items.
            var restarted = Restarted(persisted);
            var baseUrl = Settings.BaseURL;
            // Port 9 on the local machine makes every send fail, so the items must stay queued.
            Settings.BaseURL = "http://127.0.0.1:9";
            try
            {
                restarted.Start();
                await Task.Delay(400);
                // After about four retry delays all four items are still waiting.
                Assert.Equal(4, restarted.Count);
            }
            finally
            {
                // Restored in finally so a failed assertion doesn't leave later tests pointed at
                // the failing address.
                Settings.BaseURL = baseUrl;
            }
            Assert.True(await TestApp.EventuallyAsync(() => restarted.Count == 0));
            restarted.Stop();

            var cloud = IoC.Resolve<IGalroVexCloud>();
            // The note reads "second", showing the update arrived after the add.
            Assert.Equal("second", (await cloud.GetJobNoteAsync("J-106", noteId)).Text);
            Assert.Equal("Edge the walk", (await cloud.GetJobTaskAsync("J-106", taskId)).Description);
        }

        [Fact]
        public async Task AStoppedQueueSendsNothing()
        {
            await TestApp.InitAsync();
            var queue = new Queue(new SharedConcurrentQueue<QueueItem>(null));
            queue.Start();
            // The queue is stopped before anything is enqueued, so the item must still be waiting
            // 300 ms later.
            queue.Stop();
            queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object> { new TimeEntryDTO { UserId = 4, CompanyId = 1, Type = "COUT", TimeStamp = DateTime.UtcNow } } });
            await Task.Delay(300);
            Assert.Equal(1, queue.Count);
        }

        [Fact]
        public void ItemsQueuedFromManyThreadsAtOnceAreAllSaved()
        {
            string persisted = null;
            // The first saves are slow (as writing the app's settings file can be) while the others are queued.
            var queue = new Queue(new SharedConcurrentQueue<QueueItem>(null)) { Persist = x => { if (Restarted(x).Count < 3) System.Threading.Thread.Sleep(300); persisted = x; } };
            var threads = Enumerable.Range(0, 20).Select(i => new System.Threading.Thread(() =>
                queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object> { new TimeEntryDTO { UserId = i } } }))).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            // The last value assigned must hold all 20 items, so a slow early save finishing after
            // a later one would fail this.
            Assert.Equal(20, Restarted(persisted).Count);
        }

        [Fact]
        public async Task APhotoReplyGoesToThePhotoResponse()
        {
            await TestApp.InitAsync();
            NoteDto updated = null;
            // The photo reply is expected as a NoteDto sent from AddPhotoResponseService under
            // "UpdatePhoto".
            MessagingCenter.Subscribe<AddPhotoResponseService, NoteDto>(this, "UpdatePhoto", (sender, note) => updated = note);
            try
            {
                var noteId = Guid.NewGuid().ToString("N");
                var queue = new Queue(new SharedConcurrentQueue<QueueItem>(null));
                queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddJobNoteAsync, CloudParameters = new List<object> { "J-106", new NoteDTO { ID = noteId, Text = "photo" } } });
                // The response object on the item is what receives the cloud's reply to this
                // upload.
                queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddPhotoAsync, response = new AddPhotoResponseService(), CloudParameters = new List<object> { "J-106", noteId, new byte[] { 9, 8, 7 } } });
                queue.Start();

                Assert.True(await TestApp.EventuallyAsync(() => updated != null));
                queue.Stop();
                Assert.Equal(noteId, updated.Id);
                Assert.StartsWith("http://127.0.0.1", updated.Attachment.Url);
            }
            finally
            {
                // Unsubscribed in finally so later messages don't write into this test's handler.
                MessagingCenter.Unsubscribe<AddPhotoResponseService, NoteDto>(this, "UpdatePhoto");
            }
        }
    }
}
