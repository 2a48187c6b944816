/*
 * Alert page that adds no behaviour beyond DisplayPage's fixed lines.
 */
namespace NorsaVan
{
    class AlertPage : DisplayPage
    {
        public AlertPage(string name, string[] lines)
            : base(name, lines)
        {
        }
    }
}
