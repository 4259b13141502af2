/*
 * Lists two security setting kinds: images and JavaScript.
 */
namespace com.sap.nw.nwbc.browser.chromium.util
{
    public enum SecuritySettingType
    {
        Images,
        Javascript
    }
}
