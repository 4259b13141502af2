/*
 * Lists three zoom directions: up, down, and reset.
 */
namespace com.sap.nw.nwbc.browser.chromium.util
{
    public enum ZoomDirection
    {
        Up,
        Down,
        Reset
    }
}
