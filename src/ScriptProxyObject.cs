namespace com.sap.nw.nwbc.browser
{
    /// <summary>
    /// The value the control hands out as its script object.
    /// </summary>
    public class ScriptProxyObject
    {
    }
}
