/*
 * Home-page view that lists RSS channels and their posts from the shared ChannelDataSource
 * singleton. On load it subscribes to the source's loaded, synchronised, removed and feed-error
 * events. Each loaded or synchronised channel is added to Channels, the list is re-sorted by
 * Index, and the items control is rebuilt through background-priority dispatcher calls. A session
 * counter shared by those calls discards additions still queued from an earlier rebuild. A spinner
 * panel replaces the list while loading or after an error, and the refresh and try-again links
 * clear Channels and ask the source to resync everything.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Linq;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;
using System.Diagnostics;
using System;
using System.Windows.Documents;
using System.Collections.Generic;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Home
{
    public partial class PostView : AVUserControlBase
    {
        /// <summary>
        /// Incremented on every rebuild of icChannels; queued additions compare against it and drop
        /// themselves if a newer rebuild has started.
        /// </summary>
        private int _sessionId;

        private List<Channel> _channels;
        /// <summary>
        /// Created lazily, so reading it never returns null unless a caller assigns null through
        /// the setter.
        /// </summary>
        public List<Channel> Channels
        {
            get
            {
                if (_channels == null)
                {
                    _channels = new List<Channel>();
                }
                return _channels;
            }
            set
            {
                _channels = value;
            }
        }

        public PostView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first means channels arriving from the resync rebuild the list from empty
        /// rather than being appended next to copies already held.
        /// </summary>
        public void ReSyncChannels()
        {
            ShowSpinner("Loading RSS Content...", false);
            Channels.Clear();
            ChannelDataSource.Instance.SyncAllChannels();
        }

        /// <summary>
        /// bShowLink shows the try-again text, which only the feed-error path turns on; the channel
        /// list is collapsed while the spinner is visible.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowLink)
        {
            spLoading.Visibility = Visibility.Visible;
            icChannels.Visibility = Visibility.Collapsed;
            tbLoading.Text = msg;
            tbTryAgain.Visibility = bShowLink ? Visibility.Visible : Visibility.Collapsed;
        }

        public void HideSpinner()
        {
            spLoading.Visibility = Visibility.Collapsed;
            icChannels.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Wraps the incoming posts in an observable collection so each post gets a property-change
        /// subscription as it is added, then copies them onto the channel.
        /// </summary>
        private void OnChannelLoaded(object sender, ChannelLoadedEventArgs e)
        {
            HideSpinner();

            ObservableCollection<Post> posts = new ObservableCollection<Post>();
            // Subscribing before the adds matters: each Add raises CollectionChanged, which is
            // where the post's PropertyChanged gets hooked.
            posts.CollectionChanged += OnPostViewModelCollectionChanged;
            e.NewPosts.ForEach(post =>
            {
                posts.Add(post);
            });
            Channel channel = e.NewChannel;
            channel.PropertyChanged += OnChannelViewModelPropertyChanged;
            channel.Posts.Clear();
            channel.Posts.AddRange(posts);
            Channels.Add(channel);
            
            // Add them to the list box in the correct order
            List<Channel> orderedList = 
                (from c in Channels
                orderby (c.Index)
                select c).ToList();
            
            // Rebuilds the same list object in sorted order; for example, channels arriving with
            // Index 2 and then 0 end up as 0, 2 after the second event.
            Channels.Clear();
            orderedList.ForEach(c =>
            {
                Channels.Add(c);
            });

            // Bumping the session invalidates additions still pending from an earlier event. For
            // example, if event one queued A and event two clears and queues A and B before A
            // runs, event one's A sees the old session and skips, so no duplicate appears.
            _sessionId++;
            icChannels.Items.Clear();
            foreach (Channel item in Channels)
            {
                Channel pending = item;
                int sessionId = _sessionId;
                // Each channel is added in its own Background-priority call so the UI can render
                // between items; pending and sessionId are per-iteration copies captured by the
                // closure.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (sessionId == _sessionId)
                    {
                        icChannels.Items.Add(pending);
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Runs the same steps as OnChannelLoaded, so changes to how the list is built must be made
        /// in both.
        /// </summary>
        private void OnChannelSynched(object sender, ChannelLoadedEventArgs e)
        {
            HideSpinner();

            ObservableCollection<Post> posts = new ObservableCollection<Post>();
            posts.CollectionChanged += OnPostViewModelCollectionChanged;
            e.NewPosts.ForEach(post =>
            {
                posts.Add(post);
            });
            Channel channel = e.NewChannel;
            channel.PropertyChanged += OnChannelViewModelPropertyChanged;
            channel.Posts.Clear();
            channel.Posts.AddRange(posts);
            Channels.Add(channel);

            // Add them to the list box in the correct order
            List<Channel> orderedList =
                (from c in Channels
                 orderby (c.Index)
                 select c).ToList();

            Channels.Clear();
            orderedList.ForEach(c =>
            {
                Channels.Add(c);
            });

            _sessionId++;
            icChannels.Items.Clear();
            foreach (Channel item in Channels)
            {
                Channel pending = item;
                int sessionId = _sessionId;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (sessionId == _sessionId)
                    {
                        icChannels.Items.Add(pending);
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Only hides the spinner; this handler does not touch Channels or icChannels.
        /// </summary>
        private void OnChannelRemoved(object sender, ChannelRemovedEventArgs e)
        {
            HideSpinner();
        }

        private void OnChannelViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HideSpinner();
        }

        private void OnPostViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HideSpinner();
        }

        /// <summary>
        /// Keeps per-post subscriptions in step with the collection: added posts are hooked and
        /// removed ones unhooked, so removed posts stop calling into this view.
        /// </summary>
        private void OnPostViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HideSpinner();
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (Post item in e.NewItems)
                {
                    item.PropertyChanged += OnPostViewModelPropertyChanged;
                }
            }
            if (e.OldItems != null && e.OldItems.Count != 0)
            {
                foreach (Post item in e.OldItems)
                {
                    item.PropertyChanged -= OnPostViewModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The error replaces the list only when no channel has loaded yet; with at least one
        /// channel present, the error is dropped and the list stays visible.
        /// </summary>
        private void OnFeedLoadException(object sender, FeedLoadExceptionEventArgs e)
        {
            HideSpinner();
            if (Channels == null || Channels.Count <= 0)
            {
                // Falls back to a fixed text when the event carries no exception.
                ShowSpinner(string.Format("Oops...we could not load your feeds at this time.  Exception Details:\n\n{0}", e.Error != null ? e.Error.Message : "No exception information available."), true);
            }
        }

        private void lnkTryAgain_Click(object sender, RoutedEventArgs e)
        {
            ReSyncChannels();
        }        

        private void AVUserControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Emptied so channels raised after this load start a fresh list instead of adding to
            // entries from the previous visit.
            Channels.Clear();
            // The shell keeps the home page, so this runs on every visit: one subscription each.
            ChannelDataSource.Instance.ChannelLoaded -= OnChannelLoaded;
            ChannelDataSource.Instance.ChannelSynchronised -= OnChannelSynched;
            ChannelDataSource.Instance.ChannelRemoved -= OnChannelRemoved;
            ChannelDataSource.Instance.FeedLoadException -= OnFeedLoadException;
            // Removing before adding is what keeps it at one subscription, since removing a
            // handler that is not attached does nothing.
            ChannelDataSource.Instance.ChannelLoaded += OnChannelLoaded;
            ChannelDataSource.Instance.ChannelSynchronised += OnChannelSynched;
            ChannelDataSource.Instance.ChannelRemoved += OnChannelRemoved;
            ChannelDataSource.Instance.FeedLoadException += OnFeedLoadException;
        }

        private void lnkRefresh_Click(object sender, RoutedEventArgs e)
        {
            ReSyncChannels();
        }

        /// <summary>
        /// Only absolute http or https links are passed to Process.Start; relative, null or
        /// other-scheme URIs are ignored.
        /// </summary>
        private void hlTitle_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            Uri uri = hyperlink.NavigateUri;
            if (uri != null && uri.IsAbsoluteUri &&
                (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                string navigateUri = uri.AbsoluteUri;
                Process.Start(new ProcessStartInfo(navigateUri));
            }
            // Marked handled in every case, so the hosting navigation frame does not also try to
            // navigate to the link.
            e.Handled = true;
        }
    }
}
