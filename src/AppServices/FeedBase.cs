/*
 * Serializable feed model types. FeedBase holds the title, description, link and position shared
 * by feed items and supplies a PropertyChanged raise helper. Channel adds a source Url, an image
 * URL and a lazily created list of Post items, and its identity is its Url alone, compared
 * case-insensitively with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belrezo.AvenueClient.AppServices
{
  #region FeedBase class
  /// <summary>
  /// The parent class of all Channel and Post objects...
  /// </summary>
  [Serializable]
  public class FeedBase : INotifyPropertyChanged
  {
    public FeedBase()
    { }

    public FeedBase(string title, string description, string link)
    {
      this.Title = title;
      this.Description = description;
      this.Link = link;
      this.Index = 0;
    }

    public FeedBase(string title, string description, string link, int index)
    {
      this.Title = title;
      this.Description = description;
      this.Link = link;
      this.Index = index;
    }

    public string Title { get; set; }
    public string Description { get; set; }
    public string Link { get; set; }
    public int Index { get; set; }

    public override string ToString()
    {
      // Lets list controls and string formatting show the feed's title; null when no title was
      // set.
      return this.Title;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if(this.PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
  #endregion

  /// <summary>
  /// A Channel/Link container of Posts/Topics
  /// </summary>
  [Serializable]
  public class Channel : FeedBase
  {
    private List<Post> _posts;
    public Channel() { }

    public Channel(string title, string description, string link, 
      string imageUrl, string url) : base(title, description, link)
    {
      this.ImageUrl = imageUrl;
      this.Url = url;
    }

    public Channel(string title, string description, string link, 
      string imageUrl, string url, int index)
      : base(title, description, link, index)
    {
      this.ImageUrl = imageUrl;
      this.Url = url;
    }

    public string Url { get; set; }
    public string ImageUrl { get; set; }
    public List<Post> Posts
    {
      get
      {
        // The list is created on first read, so reading Posts never yields null, even after it was
        // set to null.
        if(_posts == null)
          _posts = new List<Post>();
        return _posts;
      }
      set { _posts = value; }
    }

    public override bool Equals(object obj)
    {
      Channel c = obj as Channel;
      if(c == null)
        return false;
      return (string.Equals(this.Url,c.Url, StringComparison.InvariantCultureIgnoreCase));
    }

    public override int GetHashCode()
    {
      // Uses the same comparer as Equals, so equal channels hash alike; a null Url hashes to 0.
      return Url == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Url);
    }
  }
}
