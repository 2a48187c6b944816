/*
 * Front-panel buttons reported to NorsaVan.ButtonPressed; only the two scroll buttons change
 * pages.
 */
namespace NorsaVan
{
    public enum ButtonId
    {
        BUTTON_UNKNOWN = 0,
        BUTTON_SCROLL_UP,
        BUTTON_SCROLL_DOWN
    }
}
