/*
 * Holds shared string constants; the auth URL comes from the GALVETRO_AUTH_URL environment
 * variable when set, otherwise a built-in default.
 */
namespace GalveTro.Core
{
    public static class Constants
    {
        public static readonly string jsonMediaType = "application/json";
        public static readonly string APIAuthUrl = System.Environment.GetEnvironmentVariable("GALVETRO_AUTH_URL") ?? "https://prod.example/api/auth";
        public static readonly string APIAuthToken = "Bearer <API_AUTH_TOKEN>";
    }
}
