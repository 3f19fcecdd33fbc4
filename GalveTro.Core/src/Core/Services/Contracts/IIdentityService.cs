namespace GalveTro.Core.Services.Contracts
{
    /// <summary>
    /// Given by the platform: an id that stays the same for this install of the app.
    /// </summary>
    public interface IIdentityService
    {
        string ApplicationId();
    }
}
