namespace GalveTro.Core.Services.Contracts
{
    public interface ICacheService
    {
        /// <summary>
        /// The value stored under key. getExpired: true gives a value whose time has run out as
        /// well; false gives the default for it, as for a missing key, so that the caller fetches
        /// afresh.
        /// </summary>
        T GetValue<T>(string key, bool getExpired);

        /// <summary>
        /// Stores value under key for the given number of days.
        /// </summary>
        void SetValue<T>(string key, T value, int days);

        void ClearWhereKeyPrefix(string prefix);
    }
}
