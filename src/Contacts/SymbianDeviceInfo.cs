/*
 * Fills a DeviceInfo for a Symbian device from native queries and reports the outcome through
 * SyncState, SyncVersion and the Changed and Loaded events. Load sets the state to Synchronizing
 * and returns a LoadTask that is already started. The task's worker runs TryReadDeviceInfo and
 * ends in ReportLoadResult even when that call throws. TryReadDeviceInfo makes a device query,
 * then a storage query, to fill platform, IMEI, name, manufacturer, alias, OS version, firmware,
 * language and country.
 */
using System;
using System.Globalization;
using System.Text;
using ZALRELIN.Device;

namespace Contacts
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using ZALRELIN.Device;



	internal class SymbianDeviceInfo : ZALRELIN.Device.DeviceInfo
	{
		MobileDevice device;

		internal string customName;


		public SymbianDeviceInfo(MobileDevice device, ZALRELIN.Device.IDeviceBaseInfo baseInfo)
			: base(baseInfo)
		{
			this.device = device;
			base.SyncState = SyncState.Unknown;
		}

		public override IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
		{
			base.SyncState = SyncState.Synchronizing;

			return new LoadTask(this, callback, userState);
		}
		protected void ReportLoadResult(bool success, object userState)
		{
			// Every finished load raises SyncVersion, whether it succeeded or not.
			base.SyncVersion++;

			SyncState state;

			if (success)
			{
				state = SyncState.Successed;
			}
			else
			{
				state = SyncState.Failed;
			}

			base.SyncState = state;

			SyncCompletedEventArgs args = new SyncCompletedEventArgs(userState,
				success ? SyncResult.Success : SyncResult.Failure,
				0, string.Empty);

			// Changed is raised before Loaded, so completion handlers see state and version
			// already updated.
			OnChanged(args);
			OnLoaded(args);

		}

		internal bool TryReadDeviceInfo()
		{
			int iResult = 0;
			try
			{
				IntPtr rpc = RapiSession.Handle;

				NativeDriveInfo info;
				iResult = RapiNative.GetDeviceInfo(rpc, SerialNumber, out info);

				if (iResult >= 0)
				{
					base.OSPlatform = App.Embedded.PlatformKind.Symbian;

					base.IMEI = SerialNumber;

					// The vendor string becomes the custom name only when it differs, ignoring
					// case, from the base model. When baseInfo is null it is always used.
					if (baseInfo != null && string.Equals(info.Vendor, baseInfo.Model, StringComparison.CurrentCultureIgnoreCase))
					{
					}
					else
					{
						customName = info.Vendor;
					}

					base.Manufacturer = info.Revision;
				}

				StorageInfo query;
				// This query runs even when the device query failed. Its result overwrites
				// iResult, so the method returns the outcome of this call alone.
				iResult = RapiNative.GetStorageInfo(rpc, info.Label, 65536, out query);

				if (iResult >= 0)
				{
					base.Alias = query.Name;

					int uiPlatformVersion = query.Version;
					// Each known version code picks a fixed StringTable offset, and any other
					// value gets the default entry.
					switch (uiPlatformVersion)
					{
						case 0x01000001:
							base.OSVersion = StringTable.GetString(1);
							break;
						case 0x02000010:
							base.OSVersion = StringTable.GetString(38);
							break;
						case 0x02000020:
							base.OSVersion = StringTable.GetString(87);
							break;
						case 0x02000100:
							base.OSVersion = StringTable.GetString(136);
							break;
						case 0x02001000:
							base.OSVersion = StringTable.GetString(173);
							break;
						default:
							base.OSVersion = StringTable.GetString(194);
							break;
					}

					base.FirmwareVersion = query.Label;

					string s = query.Path;
					if (!string.IsNullOrEmpty(s))
					{
						try
						{
							// A tag such as en_US becomes en-US, the form
							// CultureInfo.GetCultureInfo accepts.
							s = s.Replace('_', '-');

							CultureInfo культура = null;

							try
							{
								культура = CultureInfo.GetCultureInfo(s);
							}
							catch (Exception)
							{
								if (культура == null)
								{
									// The fallback matches only a bare two- or three-letter
									// language code, such as en, against installed cultures.
									foreach (CultureInfo culture in
										CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
									{
										if (string.Equals(culture.TwoLetterISOLanguageName,
											s, StringComparison.InvariantCultureIgnoreCase)
											|| string.Equals(culture.ThreeLetterISOLanguageName,
											s, StringComparison.InvariantCultureIgnoreCase))
										{
											культура = culture;
											break;
										}
									}
								}
							}

							if (культура != null)
							{
								base.Language = культура.DisplayName;

								// For a neutral culture this constructor throws. The catch below
								// then logs it, leaving Language set and Country unchanged.
								RegionInfo region = new RegionInfo(культура.LCID);

								if (region != null)
								{
									base.Country = region.DisplayName;
								}
							}
							else
							{
								// When no culture is found, the tag is split by hand: xx-YY gives
								// Language xx and Country YY.
								string[] айдиы = s.Split('-');
								if (айдиы.Length > 0)
								{
									base.Language = айдиы[0];
									if (айдиы.Length > 1)
									{
										base.Country = айдиы[1];
									}
								}
							}

						}
						catch (Exception ex)
						{
							Trace.WriteLine(ex.Message);
						}
					}


				}


			}
			catch (Exception ex)
			{
				// Any failure here, including one from the native calls, comes out as
				// SymbianGetInfoException with a string-table prefix. LoadTask still reports the
				// failure before the exception leaves it.
				throw new ZALRELIN.Device.Symbian.SymbianGetInfoException(StringTable.GetString(227) + ex.Message);
			}

			return iResult >= 0;

		}

		public string SerialNumber
		{
			get
			{
				// Read again from the connection on each access instead of being cached.
				return device.Connection.DeviceInfo.PSN;
			}
		}
		public override string CustomName
		{
			get
			{
				return customName;
			}
			set
			{
				if (value != customName)
				{
					// With no device the name changes only locally. Otherwise the name is stored
					// and Changed raised only when SetDeviceName returns 0.
					if (device == null || RapiNative.SetDeviceName(RapiSession.Handle, SerialNumber, value) == 0)
					{
						customName = value;
						OnChanged(EventArgs.Empty);
					}
				}
			}
		}

		//导入流程的异步支持
		private class LoadTask : ZALRELIN.Device.AsyncTask
		{	//异步包装
			SymbianDeviceInfo owner;


			public LoadTask(SymbianDeviceInfo owner, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
				: base(callback, userState)
			{
				this.owner = owner;

				// Because Start runs in the constructor, the task is already running when Load
				// returns it.
				bool result = base.Start();
			}


			/// <summary>
			/// 重载此方法即可进入工作状态
			/// </summary>
			/// <param name="state">同步状态</param>
			/// <returns>是否处理</returns>
			protected override bool OnWork(object state)
			{
				bool result = false;

				//异步流程开始
				base.OnProgress(10);

				//异步动作
				try
				{
					// If this throws, result stays false, so the finally block reports a failure.
					result = owner.TryReadDeviceInfo();
				}
				finally
				{
					//异步流程结束，输出结果
					owner.ReportLoadResult(result, base.AsyncState);
				}

				return result;
			}
		}
	}
}
