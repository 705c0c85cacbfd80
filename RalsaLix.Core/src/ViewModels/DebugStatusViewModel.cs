/*
 * A debug screen for sync status, server ping, log upload and a forced sync that captures trace
 * output into LogView. The constructor subscribes to sync start and completion messages. Those
 * handlers update the sync button, and completion also detaches the trace capture. SyncButtonText
 * is always derived from HotelService.IsSyncing, and its setter exists only to raise a change
 * notification.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using System;
using RalsaLix.Core.Services.Messages;
using RalsaLix.Core.Services;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Helpers;
using RalsaLix.Common.ViewModels;
using Newtonsoft.Json;

namespace RalsaLix.Core.ViewModels
{
    public class DebugStatusViewModel : BaseViewModel
	{
        /// <summary>
        /// These fields hold the subscription tokens. MvvmCross messenger subscriptions are weak by
        /// default, so a dropped token can end its subscription.
        /// </summary>
        private MvxSubscriptionToken _syncStarted;
		private MvxSubscriptionToken _syncCompleted;
		private MvxSubscriptionToken _hotelsChanged;
		private MvxSubscriptionToken _roomsChanged;

        private IDebugTrace _debugTrace;

        private string _pingResult;
		private string _logView = "";

		public DebugStatusViewModel()
		{
			this._debugTrace = Mvx.Resolve<IDebugTrace>();

            var messenger = Mvx.Resolve<IMvxMessenger>();

			// Main-thread delivery is used because these handlers change a bound property.
			this._syncStarted = messenger.SubscribeOnMainThread<SyncStartedMessage>(message => { 
				this.SyncButtonText = "SYNCING...";
			} );

			this._syncCompleted = messenger.SubscribeOnMainThread<SyncCompletedMessage>(message => { 
				this.SyncButtonText = "SYNC";
                // Clearing the action ends the log capture that DebugSyncCommand installs.
                this._debugTrace.TraceAction = null;
			} );

			this._hotelsChanged = messenger.Subscribe<HotelsChangedMessage>(message => {} );
			this._roomsChanged = messenger.Subscribe<RoomsChangedMessage>(message => {} );
		}

		public MvxCommand PingCommand 
        { 
            get { 
                return new MvxCommand(async () => {
                    try { 
                        PingResult = await HotelService.SendPing();
                    } catch (Exception ex) {
                        // A failed ping shows the exception message and the local time in place of
                        // a result.
                        PingResult = String.Format("Error: {0}\n{1}", ex.Message, DateTime.Now);
                    }
                });
			}
        }

        public MvxCommand UploadLogCommand 
        { 
            get { 
                return new MvxCommand(async () => {
                    var toast = Mvx.Resolve<IToastPlugin>();
                    try { 
                        // The change list is sent as JSON through the error upload call, with null
                        // as the first argument.
                        var list = JsonConvert.SerializeObject(HotelService.GetChangeList());
                        await HotelService.UploadError(null, list);
                        toast.Show("Upload Log was successful");
                    } catch (Exception ex) {
                        toast.Show(String.Format("Error: {0}", ex.Message));
                    }
                });
            }
        }

        public string PingResult 
        { 
            get { 
				return this._pingResult;
			} 
			
			set {
				this._pingResult = value; 
                RaisePropertyChanged(() => PingResult);
			}
        }

		public string LogView 
        { 
            get { 
				return this._logView;
			} 
			
			set {
				this._logView = value;
				RaisePropertyChanged(() => LogView);
			}
        }

		public string SyncButtonText 
        { 
            get { 
                return !HotelService.IsSyncing ? "SYNC" : "SYNCING...";
			} 
			
			set {
				RaisePropertyChanged(() => SyncButtonText);
			}
        }

		public MvxCommand DebugSyncCommand 
        {
            get { 
                return new MvxCommand(async () => { 
                    try {
						LogView = "";
						// Only messages tagged "mvx" are appended, one per line.
						_debugTrace.TraceAction = (level, tag, message) => { 
                            if (tag != "mvx")
								return;
							LogView = LogView + message + "\n";
						};

                        // When a sync is already running, no new one starts, but the trace action
                        // stays installed until the completion message clears it.
                        if (!HotelService.IsSyncing)
						{
                            var hotelId = AppSettings.Instance.CurrentHotelId;
                            await HotelService.Sync(hotelId, SyncModes.Force);
						} 
                    } catch (Exception ex) {
                        PingResult = String.Format("Error: {0}\n{1}", ex.Message, DateTime.Now);
					} finally {
						// Assigning here only refreshes the binding. The text itself comes from
						// IsSyncing.
						SyncButtonText = "SYNC";
					}

				});
			}
		}
	}
}
