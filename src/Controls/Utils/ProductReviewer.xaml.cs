/*
 * Shows a product's user reviews one page of 25 at a time, and lets the user write, edit, remove
 * or report them. LoadReviews starts an asynchronous ProductReviewLoader and returns at once.
 * ProductReviewLoadComplete accepts results only from the latest loader, sets the spinner status
 * and pager count, and hands the page to Inner_LoadProductReviews, which refills both
 * _product.Reviews and the list box. Reviews saved in ReviewerForm come back through
 * HandleReviewPerformed, removals reload the page, and the pager's page changes reload without
 * rebinding its item count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Telerik.Windows;
using Telerik.Windows.Controls;

using Belrezo.AuthClient;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class ProductReviewer : Belrezo.AvenueClient.Base.AVUserControlBase
    {
        #region Class Variables
        /// <summary>
        /// Bumped on each refill of the list; list additions still queued compare against it, so
        /// those from an older refill are dropped.
        /// </summary>
        int _sessionId = 0;

        /// <summary>
        /// Product whose reviews are shown; its Reviews list is refilled with only the page last
        /// loaded, not every review of the product.
        /// </summary>
        Product _product = null;

        /// <summary>
        /// Most recently started loader; completions from any other loader are ignored.
        /// </summary>
        ProductReviewLoader _currentLoader = null;
        #endregion

        #region Public Events
        public delegate void PageIndexChangedEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e);
        public event PageIndexChangedEventHandler PageIndexChanged;

        public delegate void ReviewsLoadedEventHandler(object sender, EventArgs e);
        public event ReviewsLoadedEventHandler ReviewsLoaded;
        #endregion

        #region Public Properties
        /// <summary>
        /// Sets the text brush of the loading spinner to the specified color
        /// </summary>
        public Brush SpinnerTextBrush
        {
            get
            {
                return loaderStatus.SpinnerTextBrush;
            }
            set
            {
                loaderStatus.SpinnerTextBrush = value;
            }
        }

        /// <summary>
        /// Sets and Gets the product RatingAverage to the specified value
        /// </summary>
        public double RatingAverage
        {
            get
            {
                return (double)GetValue(RatingAverageProperty);
            }
            set
            {
                double currRatingAverage = (double)GetValue(RatingAverageProperty);
                // The value is stored and the change notification raised only on a real change,
                // which is why LoadReviews resets the rating to 0 first.
                if (currRatingAverage != value)
                {
                    SetValue(RatingAverageProperty, value);
                    OnPropertyChanged("RatingAverage");
                }
            }
        }
        public static readonly DependencyProperty RatingAverageProperty =
            DependencyProperty.Register("RatingAverage", typeof(double), typeof(ProductReviewer));

        /// <summary>
        /// Gets the total number of reviews found in the current search
        /// </summary>
        public int TotalReviews
        {
            get
            {
                // Returns the pager's item count, which only loads made with bindPager set update,
                // so page changes leave it at the last bound count.
                return dpMain.ItemCount;
            }
        }
        #endregion

        #region Constructors
        public ProductReviewer()
        {
            InitializeComponent();
        }
        #endregion

        #region Nonstatic Methods
        /// <summary>
        /// Loads the reviews for the specified product, using the default page index
        /// </summary>
        public bool LoadReviews(Product p)
        {
            return LoadReviews(p, 0);
        }

        /// <summary>
        /// Load the reviews for the specified product, using the specified page index
        /// </summary>
        public bool LoadReviews(Product p, int pageIndex)
        {
            return LoadReviews(p, pageIndex, true);
        }

        /// <summary>
        /// Load the reviews for the specified product, using the specified page index and whether to bind the datapager on current search
        /// </summary>
        public bool LoadReviews(Product p, int pageIndex, bool bindPager)
        {
            // The spinner and the hidden list stay until ProductReviewLoadComplete replaces them.
            loaderStatus.Show("Loading reviews...", true);
            
            spReviews.Visibility = Visibility.Collapsed;

            // With no product nothing is requested and false is returned, leaving _product as it
            // was.
            if (p == null)
            {
                loaderStatus.Show("No reviews available.", false);
                return false;
            }

            _product = p;

            // Setting 0 first makes the next assignment differ, so it raises the change
            // notification even when the rating is unchanged; a product with no rating stays at 0.
            RatingAverage = 0;
            // The cast to uint drops the fraction, so an average of 4.7 is shown as 4.
            RatingAverage = (uint)((p.RatingAverage != null) ? p.RatingAverage.Value : 0);

            dpMain.PageIndex = pageIndex;

            try
            {
                // Search Working Thread
                ProductReviewLoader pReviewLoader = new ProductReviewLoader();
                pReviewLoader.Proxy = CurrentApp.ProxyClient;
                pReviewLoader.ProductReviewParams.FilterProduct = (ulong)p.ProductId;
                pReviewLoader.ProductReviewParams.PageNumber = pageIndex;
                pReviewLoader.ProductReviewParams.RecordsPerPage = 25;
                pReviewLoader.BindPager = bindPager;

                // Setup Search Completed Event
                pReviewLoader.ProductReviewLoadComplete += new ProductReviewLoader.ProductReviewLoadCompleteEventHandler(this.ProductReviewLoadComplete);
                // Recorded before the work starts, so a completion from any earlier request no
                // longer matches and is discarded.
                _currentLoader = pReviewLoader;

                // Run Search
                pReviewLoader.DoWorkAsync();
            }
            catch
            {
                loaderStatus.Show("An error occurred while trying to load user reviews.  Please try loading this page again, and if the problem continues, contact support", false);
                return false;
            }

            // True only means the request was started; the reviews arrive later in
            // ProductReviewLoadComplete.
            return true;
        }

        /// <summary>
        /// Called when product review loading has completed
        /// </summary>
        void ProductReviewLoadComplete(object sender, EventArgs e)
        {
            long iTotalReviews = 0;
            bool bStatusShown = false;
            ProductReviewLoader currLoader = sender as ProductReviewLoader;

            // Results from a loader replaced by a later request are ignored.
            if (currLoader != _currentLoader)
                return;

            try
            {
                // A cancelled load leaves the status untouched but still passes through the
                // finally block.
                if (currLoader.CancellationPending)
                {
                    bStatusShown = true;
                    return;
                }

                iTotalReviews = currLoader.OutTotalProductReviewCount;

                // The status set here from the count is set again in finally, unless an error or
                // cancellation path has already shown its own message.
                if (iTotalReviews > 0)
                {
                    // Product Reviews were found
                    this.loaderStatus.Hide();
                }
                else
                {
                    // No Product Reviews found
                    this.loaderStatus.Show("No reviews found.", false);
                }

                // On failure the list and the product's reviews are emptied, and the loader's
                // error text replaces the status just set.
                if (!currLoader.OutSuccess)
                {
                    this.Inner_LoadProductReviews(null);

                    loaderStatus.Show(currLoader.OutErrorMsg, false);
                    bStatusShown = true;
                    return;
                }

                // Page changes load with BindPager false, so the pager's item count is set only by
                // loads that ask for it.
                if (currLoader.BindPager)
                    this.dpMain.ItemCount = (int)currLoader.OutTotalProductReviewCount;

                this.tbUserReviews.Text = string.Format("({0})", iTotalReviews);
                this.dpMain.Visibility = Visibility.Visible;

                this.Inner_LoadProductReviews(currLoader.OutProductReviews);
            }
            catch
            {
                // Any exception while applying the results empties the list and shows a generic
                // error.
                this.Inner_LoadProductReviews(null);

                this.loaderStatus.Show("There was an error while trying to retrieve user reviews.", false);
                bStatusShown = true;
            }
            finally
            {
                // Runs on every exit path, so ReviewsLoaded fires once per completed current
                // loader, whether it succeeded, failed or was cancelled.
                if (!bStatusShown && iTotalReviews > 0)
                {
                    // Product Reviews were found
                    this.loaderStatus.Hide();
                }
                else if (!bStatusShown)
                {
                    // No Product Reviews found
                    this.loaderStatus.Show("No reviews found.", false);
                }

                this.OnReviewsLoaded(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Loads the reviews into the UI with the specified reviews
        /// </summary>
        void Inner_LoadProductReviews(List<ProductReview> reviews)
        {
            // New session number; additions still queued from the previous call now see a
            // different value and skip themselves.
            _sessionId++;

            spReviews.Visibility = Visibility.Collapsed;
            
            // The product's list is cleared before the input is read, so the argument must not be
            // _product.Reviews itself; HandleReviewPerformed passes a ToList copy for this reason.
            _product.Reviews.Clear();
            lbReviews.Items.Clear();

            // Null or empty input leaves the list hidden and both collections empty.
            if (reviews != null && reviews.Count > 0)
            {
                spReviews.Visibility = Visibility.Visible;

                foreach (ProductReview currReview in reviews)
                {
                    _product.Reviews.Add(currReview);

                    // Copy to local iterator
                    ProductReview inReview = currReview;

                    // update application state
                    int finalizedId = _sessionId;
                    // Each review is queued separately at Background priority, so the UI keeps
                    // responding while the page fills in.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Compares the captured session with the current one; if another refill
                        // began in the meantime, this stale review is not added.
                        if (finalizedId == _sessionId)
                            lbReviews.Items.Add(inReview);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Opens the dialog for writing a new review
        /// </summary>
        private void btnWriteReview_Click(object sender, RoutedEventArgs e)
        {
            ReviewerForm rf = new ReviewerForm(_product);
            rf.ReviewPerformed += new ReviewerForm.ReviewPerformedEventHandler(HandleReviewPerformed);

            PopupFrame pfReview = new PopupFrame("Add New Review", rf, Window.GetWindow(this));
            pfReview.ShowDialog();
        }

        void HandleReviewPerformed(object sender, ReviewerEventArgs e)
        {
            // Creates the list when it is missing, so both modes can add or replace entries.
            if (_product.Reviews == null)
                _product.Reviews = new List<ProductReview>();

            switch (e.Mode)
            {
                case ReviewMode.Edit:
                    // Finds the edited review by id in the current page and swaps it in at the
                    // same position; if no id matches, nothing changes.
                    for (int iRev = 0; iRev < _product.Reviews.Count; iRev++)
                    {
                        ProductReview currProductReview = _product.Reviews[iRev];
                        if (currProductReview.ProductReviewId == e.Review.ProductReviewId)
                        {
                            _product.Reviews.RemoveAt(iRev);
                            _product.Reviews.Insert(iRev, e.Review);

                            loaderStatus.Hide();
                            spReviews.Visibility = Visibility.Visible;

                            // ToList makes a separate copy, which Inner_LoadProductReviews needs
                            // because it clears _product.Reviews before reading its argument. The
                            // page is reordered newest first by creation date.
                            Inner_LoadProductReviews((from s in _product.Reviews
                                                      orderby s.DateCreated descending
                                                      select s).ToList());
                            return;
                        }
                    }
                    break;

                case ReviewMode.Create:
                    e.Review.UserIsOwner = true;
                    _product.Reviews.Add(e.Review);

                    loaderStatus.Hide();
                    spReviews.Visibility = Visibility.Visible;

                    // Reloads the first page from the server with the pager rebound, so the count
                    // includes the new review and the loaded page replaces the locally added
                    // entry.
                    this.LoadReviews(_product, 0, true);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Edit button was pressed, open editing dialog
        /// </summary>
        private void hfEdit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked hyperlink's data context is the review of its list item; anything else
            // ends the handler.
            ProductReview currPRev = (sender as Hyperlink).DataContext as ProductReview;
            if (currPRev == null)
                return;

            ReviewerForm rf = new ReviewerForm(_product, currPRev, true);
            rf.ReviewPerformed += new ReviewerForm.ReviewPerformedEventHandler(HandleReviewPerformed);

            PopupFrame pfReview = new PopupFrame("Edit Review", rf, Window.GetWindow(this));
            pfReview.ShowDialog();

        }

        /// <summary>
        /// Remove button was pressed, remove the review
        /// </summary>
        private void hfRemove_Click(object sender, RoutedEventArgs e)
        {
            ProductReview currPRev = (sender as Hyperlink).DataContext as ProductReview;
            if (currPRev == null)
                return;

            bool? bResultPrompt = this.ShowMessageConfirmDialog("Remove Review", "Are you sure you want to remove this review from '" + _product.Name + "'?");

            // A dialog closed without an answer (null) counts the same as No.
            if (bResultPrompt == null || bResultPrompt == false)
            {
                return;
            }

            if (!CurrentApp.ProxyClient.Reviews_Remove(currPRev))
            {
                this.ShowMessageDialog("Application Review Removal Error", "We could not remove the review at this time.  Please try removing the review again, and if the problem continues, contact support.");
                return;
            }

            // If the removed review was the only one on this page, the page is now empty, so the
            // first page is loaded instead; otherwise the current page is reloaded. Both calls
            // rebind the pager, so its count reflects the removal.
            if (this._product.Reviews.Count <= 1)
            {
                this.LoadReviews(_product, 0);
                return;
            }

            this.LoadReviews(_product, this.dpMain.PageIndex);
        }

        /// <summary>
        /// Check if the user wants to report abuse on the review
        /// </summary>
        private void hfReportAbuse_Click(object sender, RoutedEventArgs e)
        {
            bool? bResultPrompt = this.ShowMessageConfirmDialog("Report Abuse?", "Are you sure you want to submit an abuse claim against this review?");

            if (bResultPrompt != null && bResultPrompt == true)
            {
                AbuseReport abRep = new AbuseReport();
                abRep.DateCreated = DateTime.Now;
                abRep.ProductReviewId = ((sender as Hyperlink).DataContext as ProductReview).ProductReviewId;
                // The report text holds only the local time of the claim, in year-month-day
                // hour:minute:second form.
                abRep.ReportText = "Abuse reported on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (!CurrentApp.ProxyClient.Reviews_ReportAbuse(abRep))
                {
                    this.ShowMessageDialog("Abuse Report Error", "There was a problem sending your abuse report.  Please re-submit your abuse report, and if the problem continues, contact support.");
                    return;
                }

                this.ShowMessageDialog("Abuse Report Sent", "Your claim has been sent to our systems for tracking purposes.  Thank you for reporting the misuse!");
            }
        }

        /// <summary>
        /// Called when page index is changed
        /// </summary>
        private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            // Ignores page changes made before any product has been loaded.
            if (_product == null)
                return;

            // False keeps the pager's item count. PageIndexChanged is raised only after the new
            // page's load has started.
            if (!this.LoadReviews(_product, e.NewPageIndex, false))
            {
                this.ShowMessageDialog("Market Place Error", "We were unable to load the Market Place apps at this time.  Please try reloading.");
                return;
            }

            this.OnPageIndexChanged(new Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs(e.NewPageIndex, e.OldPageIndex));
        }

        #endregion
        
        #region Protected Event Callers
        protected virtual void OnPageIndexChanged(Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e)
        {
            if (PageIndexChanged != null)
                PageIndexChanged(this, e);
        }

        /// <summary>
        /// Raised from the finally block of ProductReviewLoadComplete.
        /// </summary>
        protected virtual void OnReviewsLoaded(EventArgs e)
        {
            if (ReviewsLoaded != null)
                ReviewsLoaded(this, e);
        }
        #endregion
    }
}
