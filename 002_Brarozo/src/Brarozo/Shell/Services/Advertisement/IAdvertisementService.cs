namespace Brarozo.Shell.Services.Advertisement
{
    /// <summary>
    /// Gives the ad the editor's panel shows.
    /// </summary>
    internal interface IAdvertisementService
    {
        Ad GetAd();
    }
}
