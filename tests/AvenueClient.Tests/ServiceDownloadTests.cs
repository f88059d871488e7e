/*
 * Runs three end-to-end service tests: a download that is cancelled and then resumed, a download
 * that is refused, and two news feed reads. The download tests give a signed-in proxy and a
 * ClientDownload to FileDownloader, run DoWork synchronously, and then check the status, the
 * ClientDownload's AppState and the file on disk. The feed tests read ChannelDataSource.Instance
 * and poll until posts appear. The default-channel read runs in a separate AppDomain so that the
 * program's own config file applies there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Xunit;
using static Belrezo.AvenueClient.Tests.ServiceSupport;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// Downloads through FileDownloader and the news feed through ChannelDataSource.
    /// </summary>
    [Collection("LocalStore")]
    public class ServiceDownloadTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own fresh folder
        /// under the temporary home.
        /// </summary>
        private readonly string _folder;

        public ServiceDownloadTests()
        {
            // Runs TestHome's static constructor, which redirects HOME, before ContentManager is
            // touched.
            TestHome.Ensure();
            Assert.True(ContentManager.CheckDatabase());
            _folder = Path.Combine(TestHome.Path, "svc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void Download_reports_progress_stops_when_cancelled_and_resumes_to_the_whole_file()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product harbor = LoadProduct(proxy, 1004);
            Buy(proxy, harbor);
            ProductVersion version = harbor.Versions[0];
            ClientDownload dl = new ClientDownload(harbor, version) { DownloadPath = Path.Combine(_folder, "DL" + Path.GetExtension(version.FileName)) };

            FileDownloader first = new FileDownloader(proxy, dl, true);
            // The handler cancels on the first progress event, so only part of the file is
            // written.
            first.FileDownloadProgressChanged += (s, e) => first.CancelRequest();
            first.DoWork();

            Assert.Equal(FileDownloaderStatus.REQUEST_CANCELDOWNLOAD, first.OutDownloadStatus);
            Assert.Equal(ApplicationState.DOWNLOAD_CANCELLED, dl.AppState);
            long partial = new FileInfo(dl.DownloadPath).Length;
            // The partial file must hold at least one byte and must be short of MediaSize. This
            // shows the transfer stopped partway through.
            Assert.InRange(partial, 1L, (long)version.MediaSize - 1);

            // A new downloader on the same ClientDownload and DownloadPath picks up the partial
            // file.
            FileDownloader resumed = new FileDownloader(proxy, dl, false);
            long firstPosition = 0;
            // Only the first progress position is kept, because the ternary leaves the value alone
            // once it is non-zero.
            resumed.FileDownloadProgressChanged += (s, e) => firstPosition = firstPosition == 0 ? e.Position : firstPosition;
            resumed.DoWork();

            Assert.Equal(FileDownloaderStatus.SUCCESS, resumed.OutDownloadStatus);
            // A first position past the partial length shows the transfer continued from the
            // existing bytes instead of starting again at zero.
            Assert.True(firstPosition > partial);
            Assert.Equal(1.0, resumed.Progress);
            // The expected bytes come from the content file with the same name under
            // StoreData/content next to the test binaries.
            string content = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreData", "content", version.FileName);
            Assert.Equal(File.ReadAllBytes(content), File.ReadAllBytes(dl.DownloadPath));
            Assert.NotNull(ContentManager.EndUserLicenseKey_Get(1004));

            // A cancel asked for between runs stops the next run before it downloads again.
            resumed.CancelRequest();
            // The cancel request stays on the downloader, so this third DoWork ends as cancelled.
            resumed.DoWork();
            Assert.Equal(FileDownloaderStatus.REQUEST_CANCELDOWNLOAD, resumed.OutDownloadStatus);
            Assert.Equal(ApplicationState.DOWNLOAD_CANCELLED, dl.AppState);
        }

        [Fact]
        public void Download_of_a_paid_product_not_owned_is_refused()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product harbor = LoadProduct(proxy, 1004);
            ClientDownload dl = new ClientDownload(harbor, harbor.Versions[0]) { DownloadPath = Path.Combine(_folder, "DL.cmd") };

            // The product was never bought here, so the download request itself fails.
            FileDownloader downloader = new FileDownloader(proxy, dl, true);
            downloader.DoWork();

            Assert.Equal(FileDownloaderStatus.ERROR_DOWNLOADREQUESTFAILED, downloader.OutDownloadStatus);
            Assert.Equal(ApplicationState.DOWNLOAD_FAILED, dl.AppState);
            // A refused request must leave no file behind at DoWork's target path.
            Assert.False(File.Exists(dl.DownloadPath));
        }

        [Fact]
        public void News_page_default_channel_reads_the_feed_the_programs_config_names()
        {
            // A fresh start of the program: its own config file and no saved feeds yet.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belrezo", "RSS Feed Reader", "feeds.xml"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // ChannelDataSource.Instance is static, and static state is kept per AppDomain. A new
            // domain that uses AvenueClient.exe.config therefore gets a fresh instance that reads
            // the program's settings.
            AppDomain program = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "AvenueClient.exe.config") });
            program.DoCallBack(ReadDefaultChannel);

            // GetData returns the array that ReadDefaultChannel stored under "titles" in the child
            // domain.
            Assert.Equal(new[] { "Editor's Picks for the autumn", "Orbit Atlas lands in December" }, program.GetData("titles"));
            AppDomain.Unload(program);
        }

        /// <summary>
        /// This is static so that DoCallBack can run it in the other domain without having to carry
        /// a test instance across.
        /// </summary>
        private static void ReadDefaultChannel()
        {
            Channel channel = ChannelDataSource.Instance.Channels.Single();
            // Posts load asynchronously. The loop polls up to 100 times at 50 ms each, about 5
            // seconds, and exits early once any post arrives.
            for (int i = 0; i < 100 && channel.Posts.Count == 0; i++)
            {
                Thread.Sleep(50);
            }

            // The callback cannot return a value, so the titles travel back as a string array in
            // the domain's data.
            AppDomain.CurrentDomain.SetData("titles", channel.Posts.Select(p => p.Title).ToArray());
        }

        [Fact]
        public void News_feed_saved_by_the_program_is_read_back_from_a_local_rss_file()
        {
            string rss = Path.Combine(_folder, "news.rss");
            File.WriteAllText(rss,
                "<rss version=\"2.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><channel><title>Belrezo News</title><description>d</description><link>http://news.example/</link>" +
                "<item><title>BelrezoLLC: Store opens</title><description>&lt;p&gt;Now &lt;b&gt;open&lt;/b&gt;&lt;/p&gt;</description><link>http://news.example/1</link><dc:date>2011-09-01</dc:date></item>" +
                "<item><title>Sale</title><description>Half price</description><link>http://news.example/2</link><pubDate>Fri, 02 Sep 2011</pubDate></item>" +
                "</channel></rss>");
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belrezo", "RSS Feed Reader");
            Directory.CreateDirectory(saved);
            // This writes feeds.xml where the program looks for saved feeds. The saved channel's
            // Url is the local RSS file, and ReadPosts holds the first item's link.
            File.WriteAllText(Path.Combine(saved, "feeds.xml"),
                "<ChannelDataSource><Channels><Channel><Title>News</Title><Url>" + rss + "</Url></Channel></Channels>" +
                "<ReadPosts><string>http://news.example/1</string></ReadPosts></ChannelDataSource>");

            Channel channel = ChannelDataSource.Instance.Channels.Single();
            for (int i = 0; i < 100 && channel.Posts.Count == 0; i++)
            {
                Thread.Sleep(50);
            }

            // The prefix before the colon in the first title is stripped. A plain title such as
            // "Sale" is kept as it is.
            Assert.Equal(new[] { "Store opens", "Sale" }, channel.Posts.Select(p => p.Title));
            Post opening = channel.Posts[0];
            // The entity-encoded HTML in the description is decoded and its tags removed, which
            // leaves "Now open".
            Assert.Equal("Now open", opening.Description);
            // The item's dc:date value becomes PublishedDate as written.
            Assert.Equal("2011-09-01", opening.PublishedDate);
            // A post counts as read when its link appears in the saved ReadPosts. The second
            // post's link is not listed there.
            Assert.True(opening.IsRead);
            Assert.False(channel.Posts[1].IsRead);
        }
    }
}
