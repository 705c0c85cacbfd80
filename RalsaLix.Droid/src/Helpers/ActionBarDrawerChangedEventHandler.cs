/*
 * Event signature for drawer changes, passing the sender and an ActionBarDrawerEventArgs.
 */
namespace RalsaLix.Droid.Helpers
{
    public delegate void ActionBarDrawerChangedEventHandler(object sender, ActionBarDrawerEventArgs e);
}
