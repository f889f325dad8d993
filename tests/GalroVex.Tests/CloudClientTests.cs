/*
 * Calls the Refit cloud client directly against the test cloud. TestCloud supplies the client,
 * signed in for every test after the login one. The tests cover login, paging of incomplete jobs,
 * adding, reading and updating a job note, deleting a bid task and uploading a photo. A refusal
 * from the server comes back as ApiException, and the tests compare its HTTP status. Ids for new
 * notes, bids and tasks come from TestDatabase.NewId, so each run adds fresh rows.
 */
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Cloud.DTO;
using GalroVex.Cloud.Request;
using Newtonsoft.Json;
using Refit;
using Xunit;

namespace GalroVex.Tests
{
    public class CloudClientTests
    {
        [Fact]
        public async Task LoginAnswersTheUserAndEmployersOrRefusesAWrongPassword()
        {
            var client = await TestCloud.ClientAsync();

            var login = await client.Login(new LoginRequest { Email = TestCloud.WorkerEmail, Password = TestCloud.WorkerPassword });
            Assert.Equal(TestCloud.WorkerId, login.ID);
            Assert.False(string.IsNullOrEmpty(login.SessionID));
            Assert.Equal(TestCloud.CompanyId, login.EmployerDetails.First().Company.ID);

            // A wrong password is refused with 401 Unauthorized, which Refit raises as
            // ApiException.
            var refused = await Assert.ThrowsAsync<ApiException>(() => client.Login(new LoginRequest { Email = TestCloud.WorkerEmail, Password = "wrong" }));
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        [Fact]
        public async Task IncompleteJobsComeInPagesThatEndWithLastPage()
        {
            var client = await TestCloud.SignedInClientAsync();
            var request = new IncompleteJobsRequest { AssigneeID = TestCloud.WorkerId, CompanyID = TestCloud.CompanyId };

            var first = await client.GetIncompleteJobs(request, 0);
            var second = await client.GetIncompleteJobs(request, 1);

            // Page 0 holds ten jobs and is not the last page, while page 1 is. Appointments across
            // both pages are in ascending order, so the pages continue one sorted list.
            Assert.Equal(10, first.Jobs.Count);
            Assert.False(first.LastPage);
            Assert.True(second.LastPage);
            var appointments = first.Jobs.Concat(second.Jobs).Select(j => j.Appointment).ToList();
            Assert.Equal(appointments.OrderBy(a => a), appointments);
            Assert.All(first.Jobs, j => Assert.Null(j.Completed));
        }

        [Fact]
        public async Task AJobNoteIsAddedThenReadBack()
        {
            var client = await TestCloud.SignedInClientAsync();
            // The first job on page 0 is the target for the note.
            var jobId = (await client.GetIncompleteJobs(new IncompleteJobsRequest { AssigneeID = TestCloud.WorkerId, CompanyID = TestCloud.CompanyId }, 0)).Jobs[0].ID;

            var noteId = TestDatabase.NewId();
            await client.AddJobNoteAsync(jobId, new NoteDTO { ID = noteId, Text = "Dog in the yard" });

            var notes = await client.GetJobNotesAsync(jobId);
            Assert.Contains(notes.Notes, n => n.Text == "Dog in the yard");
            // The update is addressed by the note's id, and reading that id back gives the new
            // text.
            await client.UpdateNoteAsync(noteId, new NoteDTO { ID = noteId, Text = "Dog in the house" });
            Assert.Equal("Dog in the house", (await client.GetNoteAsync(noteId)).Text);
        }

        [Fact]
        public async Task ABidTaskIsDeletedByItsId()
        {
            var client = await TestCloud.SignedInClientAsync();
            var bidId = await client.AddJobBidAsync(new JobBidDTO { ID = TestDatabase.NewId(), Name = "Hedges" });
            var taskId = await client.AddBidTaskAsync(bidId, new JobServiceDTO { ID = TestDatabase.NewId(), Quantity = 1 });

            await client.DeleteBidTaskAsync(bidId, taskId);

            // A second delete of the same task answers 404 NotFound, which shows the first delete
            // removed it.
            var gone = await Assert.ThrowsAsync<ApiException>(() => client.DeleteBidTaskAsync(bidId, taskId));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, gone.StatusCode);
        }

        [Fact]
        public async Task APhotoUploadIsAnsweredWithItsAttachment()
        {
            var client = await TestCloud.SignedInClientAsync();
            var jobId = (await client.GetIncompleteJobs(new IncompleteJobsRequest { AssigneeID = TestCloud.WorkerId, CompanyID = TestCloud.CompanyId }, 0)).Jobs[0].ID;
            var noteId = TestDatabase.NewId();
            await client.AddJobNoteAsync(jobId, new NoteDTO { ID = noteId, Text = "Fence" });

            // AddPhotoAsync answers raw JSON. The four bytes sent come back as an attachment of
            // size 4 on the same note, with a URL set.
            var reply = JsonConvert.DeserializeObject<NoteDTO>(await client.AddPhotoAsync(jobId, noteId, new byte[] { 1, 2, 3, 4 }));

            Assert.Equal(noteId, reply.ID);
            Assert.Equal(4, reply.Attachment.Size);
            Assert.False(string.IsNullOrEmpty(reply.Attachment.URL));
        }
    }
}
