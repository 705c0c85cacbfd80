using Android.Views;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// Shows on the menu's sync item whether a sync is running.
    /// </summary>
    public class RefreshActionButtonWrapper
    {
        private readonly IMenuItem _refreshItem;
        private bool _isSyncing;

        public RefreshActionButtonWrapper(IMenu menu)
        {
            _refreshItem = menu.FindItem(Resource.Id.menu_sync);
        }

        public bool IsSyncing
        {
            get { return _isSyncing; }
            set
            {
                _isSyncing = value;
                if (_refreshItem != null)
                    _refreshItem.Title = value ? "Syncing…" : "Sync";
            }
        }
    }
}
