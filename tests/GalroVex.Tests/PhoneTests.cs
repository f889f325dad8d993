/*
 * Checks that the phone app opens on the sign-in screen and that a cloud call saved in the queue
 * before launch is sent once the worker signs in. The held time entry carries a random marker as
 * its job id, so it can be picked out among the cloud's entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Core;
using Newtonsoft.Json;
using Xunit;

namespace GalroVex.Tests
{
    public class PhoneTests
    {
        [Fact]
        public void MainActivityStartsOnTheSignInScreenWithTheQueueItHeld()
        {
            var marker = Guid.NewGuid().ToString("N");
            var held = new List<QueueItem> { new QueueItem { CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object> { new TimeEntryDTO { UserId = 5, CompanyId = 1, JobId = marker, Type = "CIN", TimeStamp = DateTime.UtcNow } } } };
            // prepare stores the queue in the settings before the app starts. It is serialized
            // with TypeNameHandling.Auto, matching how the container reads Settings.Queue back.
            using (var phone = new TestPhone(prepare: home => Settings.Queue = JsonConvert.SerializeObject(held, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })))
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                Assert.Contains("[Login]", phone.Screen);
                // The two fields are filled by position, email first, then the password.
                phone.Do("type 1 " + TestCloud.WorkerEmail, "type 2 " + TestCloud.WorkerPassword, "tap Login");
                Assert.True(phone.Phone.WaitFor("[Bid It]"));
                // Polls the cloud's time entries until one holds the marker, blocking on Result
                // because the test method itself is synchronous.
                Assert.True(Task.Run(() => TestApp.EventuallyAsync(async () => (await TestCloud.TimeEntriesAsync(phone.Phone.BaseUrl)).ToString().Contains(marker))).Result);
            }
        }
    }
}
