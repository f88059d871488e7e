/*
 * Renders a featured product icon whose badge reflects purchase and download state. The Product
 * property is just the control's DataContext. The data-context handler looks up the product's
 * download record on each change and maps its state to a badge text. A left-button release on the
 * content grid raises a product click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// FeaturedView_Icon.xaml
    /// </summary>
    public partial class FeaturedView_Icon : Base.ProductViewBase
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        /// <value>
        /// The product.
        /// </value>
        public Product Product
        {
            // Reads and writes DataContext directly, so Product and DataContext are always the
            // same object. A context that is not a Product reads as null.
            get { return this.DataContext as Product; }
            set { this.DataContext = value; }
        }
        /// <summary>
        /// Gets or sets the product title.
        /// </summary>
        /// <value>
        /// The product title.
        /// </value>
        public string ProductTitle
        {
            get
            {
                // The title and description live only in the text block and the image tooltip;
                // they are not written to the product.
                return this.tbProd.Text;
            }
            set
            {
                this.tbProd.Text = value;
            }
        }
        /// <summary>
        /// Gets or sets the product description.
        /// </summary>
        /// <value>
        /// The product description.
        /// </value>
        public string ProductDescription
        {
            get
            {
                return (string)this.imgProd.ToolTip;
            }
            set
            {
                this.imgProd.ToolTip = value;
            }
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="FeaturedView_Icon"/> class.
        /// </summary>
        public FeaturedView_Icon()
        {
            InitializeComponent();
        }


        #region Component Events
        private void dataContextChange_Event(object sender, DependencyPropertyChangedEventArgs e)
        {
            Product oldProduct = e.NewValue as Product;
            if (oldProduct == null)
                return;

            // This queries ContentManager on every context change rather than caching on the
            // product, so the badge follows the current download state.
            ClientDownload download = AppServices.ContentManager.Downloads_Get(oldProduct.ProductId);
            // The badge shows when a download exists in any state other than NotSet, or when the
            // product is purchased. In every other case it is collapsed.
            if ((download != null && download.AppState != ApplicationState.NotSet) || oldProduct.HasPurchased)
            {
                this.tbInstalled.Visibility = Visibility.Visible;

                // This early return is the only path with a null download, so the switch below
                // always has a record to read. Example: purchased with no download gives
                // PURCHASED.
                if (oldProduct.HasPurchased && download == null)
                {
                    this.tbInstalled.Text = "PURCHASED";
                    return;
                }

                // Groups states under one label: Paused or NoSpace read DOWNLOADING, and Ready or
                // Complete read DOWNLOADED. A state the switch does not list keeps the badge's
                // previous text.
                switch (download.AppState)
                {
                    case ApplicationState.Validated:
                        {
                            this.tbInstalled.Text = "INSTALLED";
                            break;
                        }
                    case ApplicationState.Ready:
                    case ApplicationState.Complete:
                        {
                            this.tbInstalled.Text = "DOWNLOADED";
                            break;
                        }
                    case ApplicationState.Validating:
                    case ApplicationState.Installing:
                        {
                            this.tbInstalled.Text = "INSTALLING";
                            break;
                        }
                    case ApplicationState.NoSpace:
                    case ApplicationState.Downloading:
                    case ApplicationState.Paused:
                        {
                            this.tbInstalled.Text = "DOWNLOADING";
                            break;
                        }
                    case ApplicationState.IsPurchased:
                        {
                            this.tbInstalled.Text = "PURCHASED";
                            break;
                        }
                    // Reached only when the product is purchased but its download record is in the
                    // NotSet state.
                    case ApplicationState.NotSet:
                        {
                            this.tbInstalled.Text = "PURCHASED";
                            break;
                        }
                }
            }
            else
            {
                this.tbInstalled.Visibility = Visibility.Collapsed;
            }
        }

        private void gridContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnProductClick(new ProductClickEventArgs(this.DataContext as Product));
        }
        #endregion
    }
}
