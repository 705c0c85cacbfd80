namespace RalsaLix.Core.Plugins
{
	public interface IVersionPlugin
	{
		string FullVersion { get; }
	}
}
