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
        /// The setter only ever marks a post read, once per link. If ChannelDataSource already
        /// lists the link, nothing changes and no notification fires. Setting false after a read is
        /// therefore also ignored.
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set 
            {
                if (value == _isRead || ChannelDataSource.Instance.ReadPosts.Contains(this.Link))
                    return;

                _isRead = value;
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
