/*
 * Dialog content for writing a new review of a product or editing an existing one, using a rating
 * control and a review text box. On OK it sends the review to the server through the proxy client,
 * stamps it with the returned id, raises ReviewPerformed in Create or Edit mode and closes its
 * host window. A server failure shows a message and keeps the dialog open. Cancel closes without
 * raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class ReviewerForm : Belrezo.AvenueClient.Base.AVPageBase
    {
        #region Class Variables
        Product _product = null;
        /// <summary>
        /// Review being edited; only the three-argument constructor sets it, and it is updated in
        /// place on OK.
        /// </summary>
        ProductReview _productReview = null;

        /// <summary>
        /// Selects whether OK edits _productReview or creates a new review.
        /// </summary>
        bool _isEditMode = false;
        #endregion

        #region Public Events
        public delegate void ReviewPerformedEventHandler(object sender, ReviewerEventArgs e);
        /// <summary>
        /// An event indicating that a review has been created or edited
        /// </summary>
        public event ReviewPerformedEventHandler ReviewPerformed;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the current operation mode of the control
        /// </summary>
        public bool IsEditMode
        {
            get { return _isEditMode; }
            set { _isEditMode = value; }
        }

        public Product Product
        {
            get
            {
                return this._product;
            }
            set
            {
                this._product = value;
            }
        }
        #endregion

        #region Constructors
        public ReviewerForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that takes the product to review
        /// </summary>
        public ReviewerForm(Product p)
        {
            InitializeComponent();

            _product = p;
            _isEditMode = false;

            // New reviews start at a rating of 3 with empty text.
            ratReview.Value = 3;
            tbReview.Text = "";
        }

        /// <summary>
        /// Constructor that takes the product, the review to edit and whether to edit it
        /// </summary>
        public ReviewerForm(Product p, ProductReview r, bool isEditMode)
        {
            InitializeComponent();

            _product = p;
            _productReview = r;
            _isEditMode = isEditMode;

            // With isEditMode false, the passed review is stored but the form starts blank, like a
            // new review.
            if (isEditMode)
            {
                // Pre-fills the controls from the review being edited.
                ratReview.Value = (double)r.Rating;
                tbReview.Text = r.ReviewText;
            }
            else
            {
                ratReview.Value = 3;
                tbReview.Text = "";
            }
        }
        #endregion

        #region Protected Event Callers
        protected virtual void OnReviewPerformed(ReviewerEventArgs e)
        {
            if (ReviewPerformed != null)
                ReviewPerformed(this, e);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Reviews app when ok clicked
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ProductReview curREview;

            ulong uiReturnId = 0;
            if (_isEditMode)
            {
                // The caller's review object itself is changed, not a copy, so lists holding it
                // see the new values.
                curREview = _productReview;
                curREview.DateLastModified = DateTime.Now;
                // The rating is cast to uint, dropping any fraction, so 3.5 becomes 3.
                curREview.Rating = (uint)ratReview.Value;
                curREview.ReviewText = tbReview.Text;
                curREview.UserName = CurrentApp.ProxyClient.UserAlias;

                if (!CurrentApp.ProxyClient.Reviews_Edit(curREview, out uiReturnId))
                {
                    this.ShowMessageDialog("Review Edit Error", "There was a problem editing your review.  Please try editing your review again, and if the problem continues, please contact support.");
                    return;
                }
            }
            else
            {
                curREview = new ProductReview();
                curREview.DateCreated = DateTime.Now;
                curREview.DateLastModified = DateTime.Now;
                // Create mode takes the product id from _product, which comes from the constructor
                // or the Product property.
                curREview.ProductId = _product.ProductId;
                curREview.Rating = (uint)ratReview.Value;
                curREview.ReviewText = tbReview.Text;
                curREview.UserName = CurrentApp.ProxyClient.UserAlias;

                if (!CurrentApp.ProxyClient.Reviews_Create(curREview, out uiReturnId))
                {
                    this.ShowMessageDialog("Review Creation Error", "There was a problem creating your review.  Please try creating your review again and if the problem continues, please contact support.");
                    return;
                }
            }

            // Both modes take the id the server returned, so an edited review adopts whatever id
            // Reviews_Edit reports.
            curREview.ProductReviewId = uiReturnId;
            // Subscribers are notified before the host window is closed.
            this.OnReviewPerformed(new ReviewerEventArgs((_isEditMode) ? ReviewMode.Edit : ReviewMode.Create, curREview));
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Cancels the review
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without raising ReviewPerformed, so the product reviewer neither updates nor
            // reloads its list.
            Window.GetWindow(this).Close();
        }
        #endregion
    }
}
