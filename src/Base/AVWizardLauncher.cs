/*
 * Holds an ordered list of wizard pages and a current index, and moves between them one step at a
 * time. NextPage and PreviousPage stay within the list bounds. They notify the page being left,
 * change the index and raise the PageIndex change, then notify the page being entered.
 */
using System.Collections.ObjectModel;

namespace Belrezo.AvenueClient.Base
{
    public class AVWizardLauncher : AVPageBase
    {
        protected ObservableCollection<AVPageBase> _wizardPages;
        protected int _pageIndex;

        public AVWizardLauncher()
        {
            _wizardPages = new ObservableCollection<AVPageBase>();
            _pageIndex = 0;
        }

        public int PageIndex
        {
            get 
            { 
                return _pageIndex;
            }
        }

        public int NumPages
        {
            get { return _wizardPages.Count; }
        }

        public AVPageBase CurrentPage
        {
            // Throws when the page list is empty, because index 0 does not exist then.
            get { return _wizardPages[_pageIndex];}
        }

        public bool IsOnLastPage
        {
            get
            {
                // With no pages, Count - 1 is -1, so this returns false.
                if (_pageIndex != (_wizardPages.Count - 1))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsOnFirstPage
        {
            get
            {
                if (_pageIndex != 0)
                {
                    return false;
                }
                return true;
            }
        }

        public void NextPage()
        {
            if (_pageIndex < (_wizardPages.Count - 1))
            {
                CurrentPage.LostWizardFocus();
                ++_pageIndex;

                OnPropertyChanged("PageIndex");

                CurrentPage.GotWizardFocus();
            }
            
        }

        public void PreviousPage()
        {
            if (_pageIndex > 0)
            {
                CurrentPage.LostWizardFocus();
                --_pageIndex;

                OnPropertyChanged("PageIndex");

                CurrentPage.GotWizardFocus();
            }
        }

        public ObservableCollection<AVPageBase> WizardPages
        {
            get { return _wizardPages; }
            // Replacing the list keeps the old index, which may then lie outside the new list.
            set { _wizardPages = value; }
        }
        
    }
}
