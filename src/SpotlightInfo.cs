/*
 * Simple holder for one Spotlight item's link, title and description, each starting as an empty
 * string.
 */
namespace SpotlightDesktopWidget
{
    internal class SpotlightInfo
    {
        public string Url { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
    }
}
