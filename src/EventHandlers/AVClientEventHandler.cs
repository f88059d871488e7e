/*
 * Event argument types that carry a view type, a media control or a client download record to
 * event handlers. Each one takes its value in its constructor and exposes it as a property that
 * can also be set.
 */
using System;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.Utils;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Unlike the other two types, this is a plain class that does not derive from EventArgs.
    /// </summary>
    public class ViewChangedEventArgs
    {       
        AVViewType _view;

        public AVViewType View
        {
            get { return _view; }
            set { _view = value; }
        }

        public ViewChangedEventArgs(AVViewType view)
        {
            _view = view;
        }
    }

    public class ImageViewerEventArgs : EventArgs
    {
        private MediaControl _mediaControl;

        public MediaControl MediaControl
        {
            get { return _mediaControl; }
            set { _mediaControl = value; }
        }

        public ImageViewerEventArgs(MediaControl mediaControl)
        {
            _mediaControl = mediaControl;
        }
    }

    public class AppClickEventArgs : EventArgs
    {
        private ClientDownload _app;

        public ClientDownload App
        {
            get { return _app; }
            set { _app = value; }
        }

        public AppClickEventArgs(ClientDownload app)
        {
            _app = app;   
        }
    }
}
