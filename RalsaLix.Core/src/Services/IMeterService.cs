/*
 * Contract for starting and stopping channel scans on a meter at a given address, and for reading
 * back or deleting the stored ChannelScan records, one of which is the current scan.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaLix.Core.Models;

namespace RalsaLix.Core.Services
{
	public interface IMeterService
	{
		bool IsScanning { get; }
		Task StartScan(string address, FeedType feedType, int channelPlanId, string scanItemId);
		void StopScan();
		ChannelScan GetCurrentScan();
		ChannelScan GetLatestScan(string scanItemId);
		IList<ChannelScan> GetScans();
		void DeleteScan(int id);
	}
}
