/*
 * Configuration keys read through NwbcConfiguration, which looks each one up by the member's
 * ToString(), so renaming a member changes which appSettings entry it reads.
 */
namespace com.sap.nw.nwbc.config
{
    /// <summary>
    /// Configuration keys; each name is also the appSettings key.
    /// </summary>
    public enum CfgEnums
    {
        ALLOW_IMAGES,
        ALLOW_JAVASCRIPT,
        CHROMIUM_IMAGES_WHITE_LIST,
        CHROMIUM_JAVASCRIPT_WHITE_LIST,
        ChromiumCommandLines,
        ChromiumPropertyDownloadPath,
        ChromiumPropertyEnableCaching,
        ChromiumPropertyEnableGpuAcceleration,
        ChromiumPropertyEnableHighDPISupport,
        ChromiumPropertyEnableProxyAutoConfiguration,
        /// <summary>
        /// Read as bool by RequestHandler to decide whether same-origin sub frames also get the
        /// window.external script.
        /// </summary>
        ChromiumPropertyExposeWindowExternalInSameOriginSubFrames,
        ChromiumPropertyIgnoreCertificateErrors,
        ChromiumPropertyRendererStartupDialog,
        ChromiumPropertySslVersionMax,
        ChromiumPropertySslVersionMin,
        ChromiumPropertyTraceResourceResponseFilter,
        DownloadExecutionWhitelistExtension,
        EnableDownloadExecution
    }
}
