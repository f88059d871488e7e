using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Web;

using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Exceptions;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Datasource that contains the list of channels.
    /// </summary>
    [Serializable]
    public class ChannelDataSource
    {
        #region Members

        /// <summary>
        /// Persisted by XmlSerializer through the public Channels and ReadPosts properties. Methods
        /// that use these fields directly assume GetInstance has already filled them.
        /// </summary>
        private List<Channel> _channels;
        private List<string> _readPostsUrls;
        /// <summary>
        /// Set inside GetInstance before it starts any post loads, because the lambdas there read
        /// this field.
        /// </summary>
        private static ChannelDataSource instance = null;
        private static string DataFileName = "feeds.xml";
        private static string ApplicationFolderName = "Belrezo";
        private static string AppDataFolderName = "RSS Feed Reader";
        /// <summary>
        /// Static initializers run in textual order, so this must stay below the two folder names
        /// it combines. The result is ApplicationFolderName\AppDataFolderName under the per-user
        /// local application data folder.
        /// </summary>
        private static string AppDataSaveLocation = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Path.Combine(ApplicationFolderName, AppDataFolderName));

        #endregion

        #region Public Events

        /// <summary>
        /// Event that is raised when a channel has been successfully loaded from its URL.
        /// </summary>
        public event EventHandler<ChannelLoadedEventArgs> ChannelLoaded;

        /// <summary>
        /// Event that is raised when a channel has been successfully synchronised with its original url.
        /// </summary>
        public event EventHandler<ChannelLoadedEventArgs> ChannelSynchronised;

        /// <summary>
        /// Event that is raised when a channel has been removed.
        /// </summary>
        public event EventHandler<ChannelRemovedEventArgs> ChannelRemoved;

        /// <summary>
        /// Event that is raised when a channel fails to load.
        /// </summary>
        public event EventHandler<FeedLoadExceptionEventArgs> FeedLoadException;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets an instance of the ChannelDataSource object.
        /// </summary>
        public static ChannelDataSource Instance
        {
            get
            {
                // Created on first access, which may read the data file and start background
                // loads.
                if (instance == null)
                {
                    instance = GetInstance();
                }
                return instance;
            } 
        }

        /// <summary>
        /// Gets an instance of the channel list.
        /// </summary>
        public List<Channel> Channels
        {
            // The property has no setter, so XmlSerializer fills this list in place on load. That
            // is why the getter creates the list on demand.
            get { return _channels ?? (_channels = new List<Channel>()); }
        }

        /// <summary>
        /// URLs of posts marked read, compared exactly and case-sensitively when posts are built.
        /// They are saved and restored with the channels.
        /// </summary>
        public List<string> ReadPosts
        {
            get { return _readPostsUrls ?? (_readPostsUrls = new List<string>()); }
        }

        #endregion

        #region Constructors

        private ChannelDataSource()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used for sharing channels
        /// </summary>
        internal void AddChannel(string url)
        {
            // The channel joins Channels only when the background load succeeds; a failure raises
            // FeedLoadException instead. Nothing here checks whether the URL is already present.
            LoadChannelAsync(url);
        }

        /// <summary>
        /// Saves current channels to a file so that we can preserve information if/when the application is restarted.
        /// </summary>
        internal void Save()
        {
            // With no channel list there is nothing to write, and any existing data file is left
            // as it is.
            if (_channels == null)
            {
                return;
            }

            Directory.CreateDirectory(AppDataSaveLocation);

            XmlSerializer s = new XmlSerializer(typeof(ChannelDataSource));
            // FileMode.Create truncates the old file first. If Serialize fails partway, the
            // incomplete file is rejected by Load later and the default channels are used.
            using (Stream writer = new FileStream(Path.Combine(AppDataSaveLocation, DataFileName), FileMode.Create, FileAccess.Write, FileShare.None)) 
            {
                s.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Determines if a channel collection already contains a channel with the specified URL.
        /// </summary>
        /// <param name="url">URL of the channel to test if exists.</param>
        /// <returns>True if the channel exists; otherwise false.</returns>
        internal bool ContainsChannel(string url)
        {
            // Exact, case-sensitive match. SingleOrDefault throws InvalidOperationException if two
            // channels share the URL.
            return _channels.SingleOrDefault(channel => channel.Url == url) != null;
        }

        /// <summary>
        /// Determines if the specified URL is an absolute URL, and for local URLs, that the file exists.
        /// </summary>
        /// <param name="url">URL to validate.</param>
        /// <returns>True if the URL is valid; otherwise false.</returns>
        internal bool IsValidUrl(string url)
        {
            string tempUrl = url;
            Uri uri = null;
            // Only absolute URIs pass, so a bare relative path such as feeds.xml is rejected.
            if (Uri.TryCreate(tempUrl, UriKind.Absolute, out uri))
            {
                // Local file validation.
                if (uri.IsLoopback && !File.Exists(uri.LocalPath))
                {
                    // Local file URIs and localhost addresses both count as loopback, so both are
                    // checked with File.Exists against their LocalPath. A local file URI passes
                    // only when that file exists.
                    uri = null;
                }
            }
            return uri != null;
        }

        /// <summary>
        /// Removes a channel from the channel collection.
        /// </summary>
        /// <param name="url">URL of the channel to remove.</param>
        internal void RemoveChannel(string url)
        {
            // Null if no channel has this URL. List.Remove then does nothing, and ChannelRemoved
            // is still raised with a null channel.
            Channel channelToRemove = FindChannelByUrl(url);

            _channels.Remove(channelToRemove);

            if (ChannelRemoved != null)
            {
                ChannelRemoved(this, new ChannelRemovedEventArgs(channelToRemove));
            }
        }

        /// <summary>
        /// Removes all channels from the channel collection.
        /// </summary>
        internal void RemoveAllChannels()
        {
             // Raises no ChannelRemoved events.
             _channels.Clear();
        }

        /// <summary>
        /// Resubscribe to a channel so that we can load all of its posts.
        /// </summary>
        /// <param name="url"></param>
        internal void SyncChannel(string url)
        {
            // The URL must match a stored channel exactly. The result arrives later through
            // ChannelSynchronised or FeedLoadException.
            SyncChannelAsynch(FindChannelByUrl(url));
        }

        /// <summary>
        /// Resubscribe to all channels so that we can load all of their posts.
        /// </summary>
        internal void SyncAllChannels()
        {
            // One worker per channel, so completions arrive in whatever order the downloads
            // finish.
            _channels.ForEach(x => SyncChannelAsynch(x));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the channel collection.  Deserializes a local file if it exists, otherwise loads predefined channels.
        /// </summary>
        private static ChannelDataSource GetInstance()
        {
            // No data file yet: start from the default channels and fetch their posts.
            if (!File.Exists(Path.Combine(AppDataSaveLocation, DataFileName)))
            {
                instance = new ChannelDataSource();

                instance._channels = instance.LoadDefaultChannels();
                instance._channels.ForEach(channel => instance.LoadPostsAsync(channel));
            }
            else
            {
                // Load returns null for any read or parse failure. The replacement instance then
                // starts with the defaults and an empty read list.
                instance = ChannelDataSource.Load();
                if (instance == null)
                {
                    instance = new ChannelDataSource();
                    instance._channels = instance.LoadDefaultChannels();
                }

                // Uses Channels rather than _channels so that a file with no channels gives an
                // empty list instead of null.
                instance.Channels.ForEach(channel => instance.LoadPostsAsync(channel));
            }

            return instance;
        }

        /// <summary>
        /// Deserializes a local file and returns the specified object.
        /// </summary>
        /// <returns></returns>
        private static ChannelDataSource Load()
        {
            // Every exception is swallowed; callers only see null.
            try
            {
                XmlSerializer reader = new XmlSerializer(typeof(ChannelDataSource));

                using (Stream stream = new FileStream(Path.Combine(AppDataSaveLocation, DataFileName), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ChannelDataSource channelData = (ChannelDataSource)reader.Deserialize(stream);
                    stream.Close();

                    return channelData;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

#region LoadChannelWorker

        /// <summary>
        /// Helper function that invokes a background thread which retrieves xml content from a URL.
        /// </summary>
        /// <param name="url">URL of the feed.</param>
        private void LoadChannelAsync(string url)
        {
            // RunWorkerCompleted is raised through the synchronization context captured at
            // RunWorkerAsync. When started on the WPF UI thread, the completion handlers, which
            // change _channels and raise events, run on that thread.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadChannelWorkerDoWork;
            worker.RunWorkerCompleted += LoadChannelWorkerRunWorkerCompleted;
            worker.RunWorkerAsync(url);
        }

        /// <summary>
        /// Load the channel data on a background thread.
        /// </summary>
        private void LoadChannelWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            string url = e.Argument as string;
            // Runs on a pool thread. LoadChannel reports every failure as FeedLoadException, which
            // surfaces in e.Error.
            e.Result = LoadChannel(url);
        }

        /// <summary>
        /// Used to capture exceptions from the LoadChannel() function.
        /// </summary>
        private void LoadChannelWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the feed fails to load.
            if (e.Error != null)
            {
                if (FeedLoadException != null)
                {
                    // Let the app know so it can handle the exception accordingly.
                    FeedLoadException(this, new FeedLoadExceptionEventArgs(e.Error as FeedLoadException));
                }
                return;
            }

            Channel channel =  e.Result as Channel;
            // Added even when a channel with the same URL is already stored.
            _channels.Add(channel);

            if (ChannelLoaded != null)
            {
                ChannelLoaded(this, new ChannelLoadedEventArgs(channel, channel.Posts));
            }
        }

        /// <summary>
        /// Convert an rss/atom feed to a Channel object.
        /// </summary>
        /// <param name="url">URL of the feed.</param>
        /// <returns></returns>
        private Channel LoadChannel(string url)
        {
            XElement element = null;
            IEnumerable<Channel> channels = null;
            IEnumerable<Post> posts = null;
            Channel channelToReturn;

            // channels and posts are lazy queries that only run at FirstOrDefault and ToList
            // inside this try. Missing elements therefore fail here and are wrapped.
            try
            {

                // Download the rss/atom document and parse it.
                element = XElement.Load(url);

                // Silverlight does not support namespaces.  Remove them.  Not the best way.
                element = StripNameSpaces(element);

                // Each channel needs title, description and link children; a missing one throws
                // NullReferenceException on Value.
                channels = element.Descendants("channel")
                            .Select(x => new Channel(x.Element("title").Value, x.Element("description").Value, x.Element("link").Value, GetChannelImage(x), url));

                // Items need title, description and link. IsRead is taken from ReadPosts at load
                // time only.
                posts = element.Descendants("item")
							.Select(item => new Post(
                                item.Element("title").Value, 
                                StripHtml(item.Element("description").Value), 
                                item.Element("link").Value, 
                                GetDate(item)){IsRead = IsPostUrlRead(item.Element("link").Value)});

                // Yes, RSS does not support more than one channel per document, but this allows for simpler parsing of the document.
                channelToReturn = channels.FirstOrDefault();
                // A document without a channel element leaves channelToReturn null and fails here.
                // That failure is reported as FeedLoadException.
                channelToReturn.Posts = posts.ToList();
            }
            catch (System.Xml.XmlException xEx)
            {
                // XML syntax errors get their own message and everything else gets the generic
                // one. Both keep the URL and the original exception.
                throw new FeedLoadException(string.Format(Resources.Strings.ChannelDataSource_XmlException, url), url, xEx);
            }
            catch (Exception ex)
            {
                throw new FeedLoadException(string.Format(Resources.Strings.ChannelDataSource_UnhandledException, url), url, ex);
            }
            // If it throws we will handle it outside of this method.

            return channelToReturn;
        }

        /// <summary>
        /// Extracts the channel image. (If it exists)
        /// </summary>
        /// <param name="item">RSS feed item which contains the channel data.</param>
        /// <returns>channel image</returns>
        private string GetChannelImage(XElement item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Returns null unless the channel has an image element with a url child.
            XElement imageElement = item.Element("image");
            if (imageElement != null)
            {
                XElement imageUrlElelemnt = imageElement.Element("url");
                if (imageUrlElelemnt != null)
                {
                    return imageUrlElelemnt.Value;
                }
            }

            return null;
        }

        #endregion

#region LoadPostsAsync

        /// <summary>
        /// Helper function that invokes a background thread which retrieves xml content from a URL.
        /// </summary>
        /// <param name="channel">Channel whose posts are loaded.</param>
        private void LoadPostsAsync(Channel channel)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoadPostsWorkerDoWork;
            worker.RunWorkerCompleted += LoadPostsWorkerRunWorkerCompleted;
            // The stored Channel object itself is passed, and LoadPosts replaces its Posts on the
            // worker thread.
            worker.RunWorkerAsync(channel);
        }

        /// <summary>
        /// Load the channel data on a background thread.
        /// </summary>
        private void LoadPostsWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Channel channel = e.Argument as Channel;
            e.Result = LoadPosts(channel);
        }

        /// <summary>
        /// Used to capture exceptions from the LoadPosts() function.
        /// </summary>
        private void LoadPostsWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the feed fails to load.
            if (e.Error != null)
            {
                if (FeedLoadException != null)
                {
                    // Let the app know so it can handle the exception accordingly.
                    FeedLoadException(this, new FeedLoadExceptionEventArgs(e.Error as FeedLoadException));
                }
                return;
            }

            Channel channel = e.Result as Channel;
            // Matched by Url, so the first stored channel with that Url receives the posts.
            int index = _channels.IndexOf(FindChannelByUrl(channel.Url));
            if (index < 0)
                return;
            _channels[index].Posts = channel.Posts;

            if (ChannelLoaded != null)
            {
                // Initial post loads raise ChannelLoaded, the same event as a newly added channel.
                // Syncs raise ChannelSynchronised instead.
                ChannelLoaded(this, new ChannelLoadedEventArgs(channel, channel.Posts));
            }
        }

        #endregion

#region SyncChannelAsync

        /// <summary>
        /// Helper function that invokes a background thread which retrieves xml content from a URL.
        /// </summary>
        /// <param name="channelToSynch">Channel to synchronise.</param>
        private void SyncChannelAsynch(Channel channelToSynch)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += SyncChannelsWorkerDoWork;
            worker.RunWorkerCompleted += SyncChannelsWorkerRunWorkerCompleted;
            worker.RunWorkerAsync(channelToSynch);
        }

        /// <summary>
        /// Load the channel data on a background thread.
        /// </summary>
        private void SyncChannelsWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Channel channel = e.Argument as Channel;
            e.Result = LoadPosts(channel);
        }

        /// <summary>
        /// Used to capture exceptions from the LoadPosts() function.
        /// </summary>
        private void SyncChannelsWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the feed fails to load.
            if (e.Error != null)
            {
                if (FeedLoadException != null)
                {
                    // Let the app know so it can handle the exception accordingly.
                    FeedLoadException(this, new FeedLoadExceptionEventArgs(e.Error as FeedLoadException));
                }
                return;
            }

            Channel channel = e.Result as Channel;
            int index = _channels.IndexOf(FindChannelByUrl(channel.Url));
            if (index < 0)
                return;
            _channels[index].Posts = channel.Posts;

            if (ChannelSynchronised != null)
            {
                ChannelSynchronised(this, new ChannelLoadedEventArgs(channel, channel.Posts));
            }
        }

        #endregion

        /// <summary>
        /// Loads the posts of an rss/atom feed into the given Channel object.
        /// </summary>
        /// <param name="channel">Channel whose feed is loaded.</param>
        /// <returns></returns>
        private Channel LoadPosts(Channel channel)
        {
            IEnumerable<Post> posts = null;
            XElement element = null;

            try
            {
                // Blocking download or file read. It always runs on a BackgroundWorker thread.
                element = XElement.Load(channel.Url);
            
                // Silverlight does not support namespaces.  Remove them.  Not the best way.
                element = StripNameSpaces(element);


                // A title or description that starts with the prefix loses the prefix and the
                // spaces after it. The title test is case-sensitive while the description test
                // ignores case. StripHtml runs after the cut.
                posts = element.Descendants("item")
                        .Select(item => new Post(
                                    item.Element("title").Value.StartsWith("BelrezoLLC:") ? item.Element("title").Value.Substring(11).TrimStart() : item.Element("title").Value,
                                    item.Element("description").Value.StartsWith("BelrezoLLC:", StringComparison.InvariantCultureIgnoreCase) ? StripHtml(item.Element("description").Value.Substring(11).TrimStart()) : StripHtml(item.Element("description").Value), 
                                    item.Element("link").Value, 
                                    GetDate(item)) { IsRead = IsPostUrlRead(item.Element("link").Value) });

                // ToList runs the query here, inside the try, so per-item failures are wrapped
                // like load failures.
                channel.Posts = posts.ToList();
            }
            catch (System.Xml.XmlException xEx)
            {
                throw new FeedLoadException(string.Format(Resources.Strings.ChannelDataSource_XmlException, channel.Url), channel.Url, xEx);
            }
            catch (Exception ex)
            {
                throw new FeedLoadException(string.Format(Resources.Strings.ChannelDataSource_UnhandledException, channel.Url), channel.Url, ex);
            }

            return channel;
        }

        /// <summary>
        /// Determines whether a post has been previously read.
        /// </summary>
        /// <param name="url">Url of the post.</param>
        /// <returns></returns>
        private bool IsPostUrlRead(string url)
        {
            // Linear search over all read URLs, once per item.
            return ReadPosts.Contains(url);
        }

        /// <summary>
        /// Helper function that extracts the date from an xml element.
        /// </summary>
        /// <param name="item">RSS feed item which contains the date.</param>
        /// <returns></returns>
        private string GetDate(XElement item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // pubDate wins over date. The name "date" matches dc:date because StripNameSpaces
            // removed the prefix. The text is returned unparsed, or empty when neither element
            // exists.
            XElement dateElement = item.Element("pubDate");
            if (dateElement == null)
                dateElement = item.Element("date");

            if (dateElement != null)
                return dateElement.Value;

            return string.Empty;
        }

        /// <summary>
        /// Takes in an xml element and removes any/all namespace tags.
        /// </summary>
        /// <param name="xElement">XML element to strip namespaces from.</param>
        /// <returns></returns>
        private XElement StripNameSpaces(XElement xElement)
        {
            // Works on the serialized text, so these substrings are removed from post text as well
            // as from tags. For example, <dc:creator> becomes <creator>.
            string x = xElement.ToString();

            // Not optimal.
            x = x.Replace("dc:", "");
            x = x.Replace("slash:", "");
            x = x.Replace("â€“", "");
            x = x.Replace("â€¦", "");

            // A result that no longer parses throws XmlException, which is reported with the XML
            // error message.
            XElement parsedElement = XElement.Parse(x);

            return parsedElement;
        }

        /// <summary>
        /// Creates a set of default channels.
        /// </summary>
        /// <returns></returns>
        private List<Channel> LoadDefaultChannels()
        {
            List<Channel> defaultChannels = new List<Channel>();

            // The newsFeedUri app setting, when present, names the feed; a relative path starts at
            // the exe's folder, as for serviceUri. The link and the feed URL are the same address.
            string feedUrl = ConfigurationManager.AppSettings["newsFeedUri"] ?? "http://news.example/?q=rss.xml";
            if (!Uri.IsWellFormedUriString(feedUrl, UriKind.Absolute))
                feedUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, feedUrl);
            Channel newsChannel = new Channel("News", "Check out the latests news from Belrezo",
                            feedUrl, "",
                            feedUrl,0);

            defaultChannels.Add(newsChannel);

            return defaultChannels;
            
        }
        /// <summary>
        /// Removes all HTML and HTML tags from a given string
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private string StripHtml(string html)
        {
            try
            {
                if (string.IsNullOrEmpty(html))
                {
                    return string.Empty;
                }
                // Decode any HTML encoded characters. 
                string html2 = HttpUtility.HtmlDecode(html);
                // Decoding happens before tag removal, so escaped markup such as &lt;b&gt; is
                // removed as a tag too.
                StringBuilder sb = new StringBuilder(Regex.Replace(html2, @"<[^>]*>", string.Empty));

                // Each Replace is a single pass, and tabs and newlines become spaces only after
                // the double-space pass. Runs of whitespace are shortened but not always to one
                // space; four spaces become two.
                sb.Replace("  ", " ");
                sb.Replace("\t", " ");
                sb.Replace("\n", " ");
                // Cut to 500 characters plus "...", so the result is at most 503 characters long;
                // an 800-character text becomes 503.
                if (sb.ToString().Length > 500)
                {
                    sb = new StringBuilder(sb.ToString().Substring(0, 500) + "...");
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                // On any failure the original, undecoded input is returned.
                return html;
            }
        }

        /// <summary>
        /// Returns the first channel whose Url equals url (ordinal, case-sensitive), or null.
        /// Throws if a stored channel has a null Url.
        /// </summary>
        private Channel FindChannelByUrl(string url)
        {
            foreach (Channel channel in _channels)
            {
                if (channel.Url.Equals(url))
                {
                    return channel;
                }
            }

            return null;
        }
        #endregion
    }
}
