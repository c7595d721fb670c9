namespace Alrivio.Data
{
    /// <summary>
    /// The rights that a set of roles holds on one record type: each flag is set when any ^roledet row
    /// of any of the roles sets it. Built by AxRemotePond.LoadFinalRights, for the server's RightsCache
    /// and the client's HasRight alike.
    /// </summary>
    public class FinalRight
    {
        public bool CanView;
        public bool CanEdit;
        public bool CanAdd;
        public bool CanDelete;
    }
}
