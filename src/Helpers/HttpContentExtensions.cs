using System.Text.Json;

namespace DorsaBex.UI.Helpers
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// Reads the body as JSON, or gives null when the body is empty or not JSON, as an error
        /// answer's body can be.
        /// </summary>
        public static async Task<T?> ReadFromJsonOrNullAsync<T>(this HttpContent content) where T : class
        {
            try
            {
                return await content.ReadFromJsonAsync<T>();
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
