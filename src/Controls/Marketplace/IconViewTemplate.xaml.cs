/*
 * Shows one marketplace product as an icon tile whose DataContext is the Product, and turns the
 * tile's clicks into the base class's product events. When the DataContext changes,
 * dataContextChange_Event looks up the product's download in the content manager. From that
 * download's state and the purchase flag, it picks which label, buttons and captions the tile
 * shows. It also stores LAUNCH, INSTALL or REDOWNLOAD in the Tag of rsbLaunch, and rsbLaunch_Click
 * later reads that Tag to choose which event to raise, so the two methods must agree on those
 * exact strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
	public partial class IconViewTemplate : ProductViewBase
	{
		#region Class Properties
		/// <summary>
		/// Reads and writes the DataContext directly; the getter returns null when the DataContext
		/// is missing or is not a Product.
		/// </summary>
		public Product Product
		{
			get
			{
				return this.DataContext as Product;
			}

			set
			{
				this.DataContext = value;
			}
		}
		#endregion

		#region Instance Properties
		public string ProductTitle
		{
			get { return tbProd.Text; }
			set { tbProd.Text = value; }
		}

		/// <summary>
		/// The getter casts the tooltip back to string, so it throws if something other than a
		/// string was put in the tooltip.
		/// </summary>
		public string ProductDescription
		{
			get { return (string)imgProd.ToolTip; }
			set { imgProd.ToolTip = value; }
		}
		#endregion

		#region Constructor
		public IconViewTemplate()
		{
			InitializeComponent();
		}
		#endregion

        /// <summary>
        /// The get button and a left press on the view both raise the same product-click event for
        /// the bound product.
        /// </summary>
        private void rsbGet_Click(object sender, RoutedEventArgs e)
        {
            this.OnProductClick(new ProductClickEventArgs(this.Product));
        }

		private void bView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.OnProductClick(new ProductClickEventArgs(this.Product));
		}

		/// <summary>
		/// Recomputes the tile's buttons and status label from the new product; a null or
		/// non-Product value leaves the tile as it was.
		/// </summary>
		private void dataContextChange_Event(object sender, DependencyPropertyChangedEventArgs e)
		{
			Product p = e.NewValue as Product;

			if (p != null)
			{
				// A null result means the content manager has no download entry for this product
				// id.
				ClientDownload d = AppServices.ContentManager.Downloads_Get(p.ProductId);

				// Either a download entry that is not Blocked or a purchase shows the owned view;
				// a Blocked entry gets here only when the product is purchased, and then reaches
				// the Blocked case below.
				if ((d != null && d.AppState != ApplicationState.Blocked) || p.HasPurchased == true)
				{
					imgIncompatible.Visibility = Visibility.Collapsed;
					rsbGet.Visibility = Visibility.Collapsed;
					lblInstalled.Visibility = Visibility.Visible;
					rsbLaunch.Visibility = Visibility.Visible;
                    // REDOWNLOAD is the default action here; the switch below replaces it for the
                    // installed and downloaded states.
                    rsbLaunch.Content = "REDOWNLOAD";
					rsbLaunch.Tag = "REDOWNLOAD";

					//Doesn't exist - Already Bought
					if ((p.HasPurchased) && (d == null))
					{
						btnLaunch.Visibility = Visibility.Collapsed;
						btnInstall.Visibility = Visibility.Collapsed;
						lblInstalled.Text = "PURCHASED";
					}
					else
					{
        					// d cannot be null here, because a null d reaches this branch only
        					// with HasPurchased true, which the check above takes. Example: a
        					// Downloaded state gives the label DOWNLOADED and the Tag INSTALL, so
        					// a click on rsbLaunch raises the install event. A state with no case
        					// keeps the REDOWNLOAD default and leaves the label text and the three
        					// buttons as they were.
        					switch (d.AppState)
                            {
                                //Ready to Launch
                                case ApplicationState.Installed:
                                    lblInstalled.Text = "INSTALLED";
                                    btnLaunch.Visibility = Visibility.Visible;
                                    btnInstall.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    // Tag is what rsbLaunch_Click switches on; Content is only the
                                    // visible caption.
                                    rsbLaunch.Tag = "LAUNCH";
                                    rsbLaunch.Content = "LAUNCH";
                                    break;            

                                //Can Install
                                case ApplicationState.Downloaded:
                                case ApplicationState.DownloadComplete:           
                                    btnInstall.Visibility = Visibility.Visible;
                                	lblInstalled.Text = "DOWNLOADED";
                                    rsbLaunch.Tag = "INSTALL";
                                    rsbLaunch.Content = "INSTALL";
                                    btnInstall.Visibility = Visibility.Visible;
                                    btnLaunch.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    break; 
                                
                    			//Installing
                                case ApplicationState.Installing:
                                case ApplicationState.Launching:
                                    lblInstalled.Text = "INSTALLING";
                                    btnInstall.Visibility = Visibility.Collapsed;
                                    btnLaunch.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    rsbLaunch.Content = "REDOWNLOAD";
                                    rsbLaunch.Tag = "REDOWNLOAD";
                                    break;

                                //Downloading
                                case ApplicationState.Downloading:
                                case ApplicationState.Paused:
                                case ApplicationState.QuedForDownload:
                                	lblInstalled.Text = "DOWNLOADING";
                                    rsbLaunch.Content = "REDOWNLOAD";
                                    rsbLaunch.Tag = "REDOWNLOAD";
                                    btnInstall.Visibility = Visibility.Collapsed;
                                    btnLaunch.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    break;

								//Existance where not downloaded but purchased
								case ApplicationState.Purchased:								
                                    lblInstalled.Text = "PURCHASED";
                                    rsbLaunch.Content = "REDOWNLOAD";
                                    rsbLaunch.Tag = "REDOWNLOAD";
                                    btnInstall.Visibility = Visibility.Collapsed;
                                    btnLaunch.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    break;

								//Purchased but incompatiable
								case ApplicationState.Blocked:
                                    lblInstalled.Text = "PURCHASED";
                                    rsbLaunch.Content = "REDOWNLOAD";
                                    rsbLaunch.Tag = "REDOWNLOAD";
                                    btnInstall.Visibility = Visibility.Collapsed;
                                    btnLaunch.Visibility = Visibility.Collapsed;
                                    btnRedownload.Visibility = Visibility.Visible;
                                    break;
							}
						}
					}

					//Catch All Not Downloaded
					else
					{
						// Neither downloaded nor purchased, so the tile offers the get button
						// instead of the owned view.
						lblInstalled.Visibility = Visibility.Collapsed;
						rsbLaunch.Visibility = Visibility.Collapsed;
						rsbGet.Visibility = Visibility.Visible;

						//Version control
						if (p.Versions.Count <= 0)
							liGet.Visibility = Visibility.Collapsed;
					}

				// This runs after both branches, so the product's own flag sets the icon's final
				// visibility in every state, and the tooltip shows the product's incompatibility
				// text.
				imgIncompatible.Visibility = (p.ShowIncompatibilityIcon ? Visibility.Visible : Visibility.Collapsed);;
				imgIncompatible.ToolTip = p.IncompatibleString;
				}
		}

			/// <summary>
			/// Raises the event that matches the Tag set by dataContextChange_Event; an unknown or
			/// null Tag, or a DataContext that is not a Product, raises nothing.
			/// </summary>
			private void rsbLaunch_Click(object sender, RoutedEventArgs e)
			{
				Product p = this.DataContext as Product;
				if (p != null)
				{
					switch (rsbLaunch.Tag as string)
					{
						case "LAUNCH":
							this.OnLaunchApplication(new ProductClickEventArgs(p));
							break;
						case "REDOWNLOAD":
							this.OnRedownloadApplication(new ProductClickEventArgs(p));
							break;
						case "INSTALL":
							this.OnInstallApplication(new ProductClickEventArgs(p));
							break;
					}
				}
			}

		/// <summary>
		/// These handlers pass DataContext as Product without a null check, so the event arguments
		/// carry null when no product is bound.
		/// </summary>
		private void btnGetNow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnGetItNow(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnAddCart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnAddToCart(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnAddWishlist_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnAddToWishlist(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnLaunch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnLaunchApplication(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnInstall_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnInstallApplication(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnRedownload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnRedownloadApplication(new ProductClickEventArgs(this.DataContext as Product));
		}

		private void btnAddAsGift_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.OnAddAsGift(new ProductClickEventArgs(this.DataContext as Product));
		}
	}
}
