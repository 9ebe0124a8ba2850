/*
 * Holds the state for a news list: the items, loading and syncing flags, and whether any news
 * exists. Each setter raises PropertyChanged by hand on every assignment, even when the value is
 * unchanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UOLauncher.Core.Models;

namespace UOLauncher.Client.ViewModels
{
    public class NewsViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<NewsItem> _newsItems = new();
        private bool _isLoading = false;
        private bool _hasNews = false;
        private bool _isSyncing = false;

        public ObservableCollection<NewsItem> NewsItems
        {
            get => _newsItems;
            set
            {
                _newsItems = value;
                OnPropertyChanged();
                // HasNews follows the collection's count at the moment it is assigned. NewsItems
                // is announced first, then HasNews.
                HasNews = _newsItems.Count > 0;
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                _isSyncing = value;
                OnPropertyChanged();
            }
        }

        public bool HasNews
        {
            get => _hasNews;
            set
            {
                _hasNews = value;
                OnPropertyChanged();
                // HasNoNews has no backing field and is derived from HasNews, so its change is
                // announced here whenever HasNews is set.
                OnPropertyChanged(nameof(HasNoNews));
            }
        }

        public bool HasNoNews => !HasNews;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
