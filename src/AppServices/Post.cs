using System;
using System.Linq;

namespace Belrezo.AvenueClient.AppServices
{
    [Serializable]
    public class Post : FeedBase
    {
        public Post()
        { }

        public Post(string title, string description, string link, string publishedDate):
            base(title,description,link)
        {
            this.PublishedDate = publishedDate;            
        }

        public string PublishedDate { get; set; }

        private bool _isRead;


        /// <summary>
        /// The setter only ever marks a post read; setting false is ignored. The link is added to
        /// ChannelDataSource's read list once, so a link already listed there (a post read before
        /// the feed was reloaded) still marks the post read. Not saved with the post: the read list
        /// keeps it, and setting it while the data file is read would reach
        /// ChannelDataSource.Instance before that instance exists.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRead
        {
            get { return _isRead; }
            set 
            {
                if (!value || _isRead)
                    return;

                _isRead = true;
                if (!ChannelDataSource.Instance.ReadPosts.Contains(this.Link))
                    ChannelDataSource.Instance.ReadPosts.Add(this.Link);

                OnPropertyChanged("IsRead");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;

                // Selecting writes the backing field directly, so the link is not added to
                // ReadPosts and no IsRead change is raised.
                if (value)
                    this._isRead = value;

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
