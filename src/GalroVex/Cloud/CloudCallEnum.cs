namespace GalroVex.Cloud
{
    /// <summary>
    /// Labels each offline change by the cloud call that will replay it; names match IGalroVexCloud
    /// methods.
    /// </summary>
    public enum CloudCallEnum
    {
        /// <summary>
        /// Only calls that change data are listed; reads such as GetJobAsync are left out.
        /// </summary>
        AddJobNoteAsync, UpdateJobNoteAsync, DeleteJobNoteAsync, AddJobTaskAsync, UpdateJobTaskAsync, DeleteJobTaskAsync, UpdateJobAsync, 
        AddJobBidAsync, AddClientAsync, AddSignatureAsync, DeleteSignatureAsync, AddPhotoAsync, AddBidNoteAsync, UpdateBidNoteAsync, 
        DeleteBidNoteAsync, AddBidTaskAsync, UpdateBidTaskAsync, DeleteBidTaskAsync, AddBidPhotoAsync, AddTimeEntry
    }
}
