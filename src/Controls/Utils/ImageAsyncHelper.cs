/*
 * Attached property that gives an Image its Source from a URI checked off the UI thread. Setting
 * SourceUri creates a new helper holding the URI and binds Image.Source to its VerifiedUri with
 * IsAsync, so the getter's DNS lookup runs in the background. Any failure falls back to the
 * bundled image.
 */
namespace Belrezo.AvenueClient.Controls.Utils
{
    using System;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class ImageAsyncHelper : DependencyObject
    {
        /// <summary>
        /// The callback casts the target to Image, so attaching this to another element type
        /// throws.
        /// </summary>
        public static readonly DependencyProperty SourceUriProperty =
            DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(ImageAsyncHelper), new PropertyMetadata()
            {
                PropertyChangedCallback = (obj, e) =>
                {
                    ((Image)obj).SetBinding(Image.SourceProperty, new Binding("VerifiedUri") { Source = new ImageAsyncHelper { GivenUri = ((Uri)e.NewValue) }, IsAsync = true });
                }
            });

        public static Uri GetSourceUri(DependencyObject obj)
        {
            return (Uri)obj.GetValue(SourceUriProperty);
        }

        public static void SetSourceUri(DependencyObject obj, Uri value)
        {
            obj.SetValue(SourceUriProperty, value);
        }

        private Uri GivenUri;

        public Uri VerifiedUri
        {
            get
            {
                try
                {
                    // A null GivenUri throws here and is caught, which also yields the fallback.
                    if (string.IsNullOrEmpty(GivenUri.OriginalString))
                    {
                        GivenUri = new Uri(@"/Images/128/Belrezo_Mark.png", UriKind.Relative);
                    }

                    if (GivenUri.OriginalString.StartsWith("/"))
                    {
                        return this.GivenUri;
                    }

                    // The result is discarded, and the call only matters if it throws. An
                    // unresolvable host, or a relative URI without a leading slash, ends in the
                    // fallback.
                    Dns.GetHostEntry(this.GivenUri.DnsSafeHost);
                    return this.GivenUri;
                }
                catch (Exception)
                {
                    return new Uri(@"/Images/128/Belrezo_Mark.png", UriKind.Relative);
                }
            }
        }
    }
}
