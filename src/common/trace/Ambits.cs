/*
 * Marker types used only as generic arguments to tag log lines; Log<Ambits.Chrome> writes
 * "[Chrome]".
 */
namespace com.sap.nw.nwbc.util.trace.ambit
{
    public static class Ambits
    {
        public sealed class Chrome
        {
        }
    }
}
