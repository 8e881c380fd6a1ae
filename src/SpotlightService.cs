using System.Text.Json;
using Microsoft.Win32;

namespace SpotlightDesktopWidget
{
    /// <summary>
    /// Reads the picture Windows Spotlight shows on the desktop now from the registry, where
    /// Creatives holds the pictures in rotation as JSON and ImageIndex the current one.
    /// </summary>
    internal static class SpotlightService
    {
        private const string CreativesKey =
            @"Software\Microsoft\Windows\CurrentVersion\DesktopSpotlight\Creatives";

        private const string EdgePrefix = "microsoft-edge:";

        /// <summary>
        /// The current picture's ctaUri as stored; cheap enough for the refresh timer.
        /// </summary>
        public static string GetCurrentSpotlightUrl()
        {
            using (JsonDocument creatives = ReadCreatives(out int index))
            {
                return GetAdString(creatives.RootElement[index], "ctaUri");
            }
        }

        /// <summary>
        /// The current picture, read off the UI thread; the page URL loses its Edge prefix so the
        /// default browser opens it.
        /// </summary>
        public static Task<SpotlightInfo> GetCurrentAsync()
        {
            return Task.Run(() =>
            {
                using (JsonDocument creatives = ReadCreatives(out int index))
                {
                    JsonElement picture = creatives.RootElement[index];
                    string url = GetAdString(picture, "ctaUri");
                    if (url.StartsWith(EdgePrefix, StringComparison.OrdinalIgnoreCase))
                        url = url.Substring(EdgePrefix.Length);

                    return new SpotlightInfo
                    {
                        Url = url,
                        Title = GetAdString(picture, "title"),
                        Description = GetAdString(picture, "description")
                    };
                }
            });
        }

        /// <summary>
        /// The key is opened and closed on each read, so a change Spotlight made since is seen.
        /// </summary>
        private static JsonDocument ReadCreatives(out int index)
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(CreativesKey))
            {
                if (key?.GetValue("Creatives") is not string json ||
                    key.GetValue("ImageIndex") is not int imageIndex)
                {
                    throw new InvalidOperationException(
                        "Windows Spotlight data was not found; Spotlight may not be the desktop background.");
                }

                index = imageIndex;
                return JsonDocument.Parse(json);
            }
        }

        /// <summary>
        /// An absent field gives "", SpotlightInfo's default.
        /// </summary>
        private static string GetAdString(JsonElement picture, string name)
        {
            return picture.TryGetProperty("ad", out JsonElement ad) &&
                   ad.TryGetProperty(name, out JsonElement value)
                ? value.GetString() ?? ""
                : "";
        }
    }
}
