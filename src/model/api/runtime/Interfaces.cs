/*
 * Small contracts around the browser: the outcome of a script call (a Success flag and an untyped
 * Result), an empty debug-tools marker, and two event sources. One relays key gestures, menu
 * shortcuts and UI block state; the other reports a download before it starts and as it changes.
 */
using System;
using com.sap.nw.nwbc.model.api.configuration.events;

namespace com.sap.nw.nwbc.model.api.runtime
{
    public interface IJavascriptResponse
    {
        bool Success { get; }
        /// <summary>
        /// Typed as object, so callers cast it after checking Success.
        /// </summary>
        object Result { get; }
    }

    public interface IWebDebugTools
    {
    }

    public interface IRemoteInputGestureTransmitter
    {
        event EventHandler<InputGestureEventArgs> RemoteInputGesture;
        event EventHandler<EventArgs> MenuShortcut;
        event EventHandler<EventArgs> UiBlocked;
        event EventHandler<EventArgs> UiUnblocked;
    }

    public interface IDownloadItemHandler
    {
        event EventHandler<IDownloadItemEventArgs> BeforeDownloadStarted;
        event EventHandler<IDownloadItemEventArgs> DownloadItemUpdated;
    }
}
