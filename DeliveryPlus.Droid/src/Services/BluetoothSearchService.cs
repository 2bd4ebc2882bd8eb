/*
 * Lists, discovers, pairs and test-connects Bluetooth devices on Android, and reports every result
 * through events rather than return values. The public Start and Check methods return at once and
 * do their work on new threads. BuildDeviceList and FindDevice fill foundDevices from the bonded
 * devices, and OnReceive keeps it current from discovery and bond-state broadcasts.
 * PairDeviceAsync and ConnectAsync look devices up by address in that list. Events can therefore
 * be raised from worker threads as well as from the thread that delivers broadcasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core.Services;
using Android.App;
using Android.Content;
using Android.Bluetooth;
using Android.OS;

namespace DeliveryPlus.Droid.Services
{
    /// <summary>
    /// Registers itself for discovery and bonding broadcasts on creation and unregisters in the
    /// finalizer.
    /// </summary>
    internal class BluetoothSearchService : BroadcastReceiver, IBluetoothSearchService
    {
        /// <summary>
        /// Raised once for each bonded device when a list is built, and again for each ActionFound
        /// broadcast.
        /// </summary>
        public event BluetoothDeviceFoundEvent BluetoothDeviceFound;
        /// <summary>
        /// Raised only from OnReceive, when an ActionDiscoveryFinished broadcast arrives.
        /// </summary>
        public event BluetoothDiscoveryCompleteEvent BluetoothDiscoveryComplete;
        /// <summary>
        /// Also carries progress messages, tagged Information, Initializing or Success, so not
        /// every call reports a failure.
        /// </summary>
        public event BluetoothErrorEvent BluetoothError;
        /// <summary>
        /// Raised exactly once at the end of each ConnectAsync call.
        /// </summary>
        public event BluetoothConnectionEvent BluetoothConnection;
        /// <summary>
        /// Raised by PairDeviceAsync when the device is already paired or cannot be found, and by
        /// OnReceive on bond-state broadcasts.
        /// </summary>
        public event BluetoothPairingStatusChangedEvent BluetoothPairingStatusChanged;



        /// <summary>
        /// Shared by worker threads and OnReceive, and the list itself serves as the lock. Entries
        /// are matched by Address.
        /// </summary>
        private List<BluetoothDevice> foundDevices = new List<BluetoothDevice>();

        public BluetoothSearchService()
        {
            // The three actions match the cases handled in OnReceive's switch.
            IntentFilter iFilter = new IntentFilter(); 
            iFilter.AddAction(BluetoothDevice.ActionFound);
            iFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            iFilter.AddAction(BluetoothDevice.ActionBondStateChanged);
            // Registered on the application context so the receiver does not depend on any one
            // activity's lifetime.
            Application.Context.RegisterReceiver(this, iFilter);
        }


        ~BluetoothSearchService()
        {
            // Undoes the registration made in the constructor.
            Application.Context.UnregisterReceiver(this);
        }

        /// <summary>
        /// With pairedDevicesOnly true, discovery is never started, so this call leads to no
        /// BluetoothDiscoveryComplete event.
        /// </summary>
        public void StartBluetoothDiscoveryAsync(bool pairedDevicesOnly)
		{
            new Thread(() =>
			{
                BuildDeviceList(pairedDevicesOnly);
            }).Start();
        }

        private static BluetoothPairingState ToBluetoothPairingState(Bond bondState)
        {
            // Bond states other than the three handled map to Unknown.
            BluetoothPairingState retState = BluetoothPairingState.Unknown;

            switch (bondState)
            {
				// Example: a device with BondState Bonding is reported as Pairing.
				case Bond.Bonded:
	                retState = BluetoothPairingState.Paired;
						break;
				case Bond.Bonding:
					retState = BluetoothPairingState.Pairing;
						break;
				case Bond.None:
	                retState = BluetoothPairingState.NotPaired;
						break;
            }
            
            return retState;
        }

        //=====================================================
        //- BuildDeviceList : Perform device discovery.
        //=====================================================
        private void BuildDeviceList(bool pairedDevicesOnly)
        {
            // Each search starts empty; bonded devices are reported first, and discovery results
            // arrive later through OnReceive. The list is shared with OnReceive, so it is changed
            // only under its lock.
            lock (foundDevices) foundDevices.Clear();

            if (BluetoothAdapter.DefaultAdapter != null)
            {
                if (foundDevices.Count == 0 && BluetoothAdapter.DefaultAdapter != null)
                {
                    foreach (BluetoothDevice bondedDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
                    {
                        lock (foundDevices) foundDevices.Add(bondedDevice);
                        // The event is raised outside the lock, so a handler never runs while
                        // holding foundDevices.
                        BluetoothDeviceFound?.Invoke(this, new BluetoothDeviceData() {Name=bondedDevice.Name,Address=bondedDevice.Address,PairingStatus= ToBluetoothPairingState(bondedDevice.BondState)});
                    }
                }

                if (!pairedDevicesOnly)
                {
                    // Discovery runs asynchronously; found devices arrive as ActionFound
                    // broadcasts and the end as ActionDiscoveryFinished.
                    BluetoothAdapter.DefaultAdapter.StartDiscovery();
                }
            }
        }

		/// <summary>
		/// Returns at once, and the outcome arrives through BluetoothConnection. The new thread
		/// only starts ConnectAsync, so after the first await the rest may continue on another
		/// thread.
		/// </summary>
		public void CheckForConnectionAsync (string deviceAddress)
		{
			new Thread(async () =>
			{
				await ConnectAsync(deviceAddress);
			}).Start();
        }

        /// <summary>
        /// Returns at once. An already paired device is reported through
        /// BluetoothPairingStatusChanged, and a new pairing through the later bond-state broadcast.
        /// </summary>
        public void StartPairDeviceAsync(string deviceAddress)
        {
            new Thread(() =>
            {
                PairDeviceAsync(deviceAddress);
            }).Start();
        }

        private BluetoothDevice FindDevice(string deviceAddress)
        {
            BluetoothDevice retDevice = null;
            // When no search has run yet, the list is filled from the bonded devices so a pair or
            // test request can still find them. OnReceive changes the list on another thread, so
            // it is filled and searched under its lock.
            lock (foundDevices)
            {
                if(foundDevices.Count == 0)
                {
                    if (BluetoothAdapter.DefaultAdapter != null)
                    {
                        foreach (BluetoothDevice bondedDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
                        {
                            foundDevices.Add(bondedDevice);
                        }
                    }
                }
                // Where is lazy: Count and ElementAt both run while the lock is still held, and
                // the first entry with a matching address wins.
                IEnumerable<BluetoothDevice> selDevices = foundDevices.Where(x => x.Address == deviceAddress);
                if (selDevices != null && selDevices.Count() > 0)
                {
                    retDevice = selDevices.ElementAt(0);
                }
            }

            return retDevice;
        }

        private void PairDeviceAsync(string deviceAddress)
        {
            BluetoothDevice selDevice = FindDevice(deviceAddress);

            // Sent as is when the device is not found: empty name and Unknown status.
            BluetoothDeviceData retDevice = new BluetoothDeviceData() {Name = string.Empty,Address=deviceAddress,PairingStatus = BluetoothPairingState.Unknown};

            if (selDevice != null)
            {
                // Example: BondState None or Bonding starts CreateBond, while Bonded reports
                // Paired at once without contacting the device.
                if(selDevice.BondState != Bond.Bonded)
                {
                    BluetoothError?.Invoke(this, "Pairing to device @ " + deviceAddress, BluetoothErrorType.Information);
                    // CreateBond only starts pairing; the result comes later as an
                    // ActionBondStateChanged broadcast raised from OnReceive.
                    selDevice.CreateBond();
                }
                else
                {
                    retDevice.Name = selDevice.Name;
                    retDevice.PairingStatus = BluetoothPairingState.Paired;
                    BluetoothPairingStatusChanged?.Invoke(this, retDevice);
                }
            }
            else
            {
                BluetoothError?.Invoke(this, "Failed to find device @ " + deviceAddress, BluetoothErrorType.NoDevice);
                BluetoothPairingStatusChanged?.Invoke(this, retDevice);
            }
        }

        private async Task ConnectAsync(string deviceAddress)
        {
            // Can return a bonded device even when no search has run, because FindDevice fills the
            // list from the bonded devices first.
            BluetoothDevice selDevice = FindDevice(deviceAddress);
            BluetoothDeviceData retDevice = new BluetoothDeviceData() {Address = deviceAddress,Name =string.Empty };
            BluetoothStatus retStatus = new BluetoothStatus() {StatusText = string.Empty,ConnectionText =string.Empty,IsConnected=false,TextColor= BluetoothStatus.StatusTextColor(BluetoothErrorType.Initializing)};
            
            if ( selDevice != null)
			{
				// A running discovery is stopped before the test connect, and the device name is
				// recorded for the final event.
				BluetoothAdapter.DefaultAdapter.CancelDiscovery();

				retDevice.Name = selDevice.Name;
				BluetoothError?.Invoke(this, "Device Found, Initializing ...", BluetoothErrorType.Initializing);

				try
				{
					Java.Util.UUID useThisUuid = null;
					// Same UUID rule as the scanner service: the serial port UUID is preferred,
					// otherwise the first listed UUID.
					var serviceUuids = selDevice.GetUuids();
					if (serviceUuids != null)
					{
						foreach (var iUuid in serviceUuids)
						{
							if (iUuid.ToString() == Services.BluetoothScannerService.BluetoothSerialPortUUID)
							{
								useThisUuid = iUuid.Uuid;
							}
							else if (useThisUuid == null)
							{
								useThisUuid = iUuid.Uuid;
							}
						}
					}
					// A device whose UUIDs are null or empty is not tried. In that case the status
					// says no UUIDs could be read, unlike the scanner service, which falls back to
					// the serial port UUID.
					if (useThisUuid != null)
					{
	                    BluetoothSocket testSocket = selDevice.CreateRfcommSocketToServiceRecord(useThisUuid);
						if (testSocket != null)
	                    {
							try
							{
								BluetoothError?.Invoke(this, "Attempting to connect ...", BluetoothErrorType.Information);

								// A test connect only: the socket is closed in every case, and the
								// outcome is reported through BluetoothConnection.
								await testSocket.ConnectAsync();
								// The connect throws when it fails, so this branch is normally
								// reached only after success.
								if (testSocket.IsConnected)
								{
									BluetoothError?.Invoke(this, "Connected", BluetoothErrorType.Success);
									retStatus.ConnectionText = "Connected";
									retStatus.StatusText = "Connection Successfull.";
									retStatus.IsConnected = true;
									retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Success);
									testSocket.Close();
								}
								else
								{
									BluetoothError?.Invoke(this, "Conneciton Failed", BluetoothErrorType.Success);
									retStatus.ConnectionText = "Not Connected";
									retStatus.StatusText = "Connection Failed.";
									retStatus.IsConnected = false;
									retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
								}
							}
							catch(Exception ex)
							{
								// The exception message becomes the ConnectionText shown to the
								// user.
								BluetoothError?.Invoke(this, "Conneciton Failed", BluetoothErrorType.Success);
								retStatus.ConnectionText = ex.Message;
								retStatus.StatusText = "Connection Failed.";
								retStatus.IsConnected = false;
								retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
							}
							finally
	    					{
	        					// Runs even when ConnectAsync throws, so the test socket is closed
	        					// on every path through this try.
	        					testSocket.Close();
	    					}
	                    }
	                    else
	                    {
	                        // Reached only when CreateRfcommSocketToServiceRecord returns null
	                        // instead of throwing.
	                        BluetoothError?.Invoke(this, "Device Does Not Allow Connections", BluetoothErrorType.Error);
							retStatus.ConnectionText = "Device Does Not Allow Connections";
	                        retStatus.StatusText = "Failed to create socket";
	                        retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
	                    }
					}
					else
					{
						BluetoothError?.Invoke(this, "Device Does Not Allow Connections", BluetoothErrorType.Error);
						retStatus.ConnectionText = "Device Does Not Allow Connections";
						retStatus.StatusText = "Failed to retrieve UUID's";
						retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
					}
				}
				catch(Exception ex)
				{
					// Catches failures from GetUuids or socket creation, before any connect was
					// tried. Connect failures are caught in the inner catch.
					BluetoothError?.Invoke(this, "Exception : " + ex.Message, BluetoothErrorType.Error);
					retStatus.ConnectionText = ex.Message;
					retStatus.StatusText = "Failed to open socket";
					retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
				}
			}
			else
	        {
				BluetoothError?.Invoke(this, "Failed to find device @ " + deviceAddress, BluetoothErrorType.NoDevice);
				// IsConnected stays false from the initial status, so only the text and colour
				// need setting.
				retStatus.StatusText = "Failed to find device @ :" + deviceAddress;
	            retStatus.TextColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
	        }
            // Raised on every path, with retStatus showing success or the reason for failure.
            BluetoothConnection?.Invoke(this, retDevice, retStatus);
        }

        public override void OnReceive(Context context, Intent intent)
		{
			switch (intent.Action)
			{
				case BluetoothDevice.ActionFound:
				case BluetoothDevice.ActionBondStateChanged:
				{
					// Both handled device actions carry the device in ExtraDevice.
					BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
					bool newDevice = true;
					// Broadcasts update entries by address, so a device seen again or changing
					// bond state replaces its old entry instead of being added twice.
					lock (foundDevices)
					{
						for (int iDevice = 0; iDevice < foundDevices.Count; iDevice++)
						{
							// The loop keeps going after a match, so every entry with this address
							// is replaced.
							if (foundDevices[iDevice].Address == device.Address)
							{
								foundDevices[iDevice] = device;
								newDevice = false;
							}
						}
						if (newDevice)
						{
							foundDevices.Add(device);
						}
					}

					// Both actions update the list in the same way, and only the event raised
					// differs.
					if (intent.Action ==  BluetoothDevice.ActionFound)
					{
						BluetoothDeviceFound?.Invoke(this, new BluetoothDeviceData() { Name = device.Name, Address = device.Address, PairingStatus = ToBluetoothPairingState(device.BondState) });
					}
					else
					{
						BluetoothPairingStatusChanged?.Invoke(this, new BluetoothDeviceData(){Name = device.Name,Address=device.Address,PairingStatus= ToBluetoothPairingState(device.BondState) });
					}
				}
				break;
				case BluetoothAdapter.ActionDiscoveryFinished:
				{
					// The snapshot is built under the lock, and the event is raised after the lock
					// is released.
					List<BluetoothDeviceData> devices = new List<BluetoothDeviceData>();
					// The whole list, bonded devices included, is reported when discovery ends.
					lock (foundDevices)
					{
						foreach (BluetoothDevice iDevice in foundDevices)
						{
							devices.Add(new BluetoothDeviceData(){Name = iDevice.Name,Address=iDevice.Address,PairingStatus = ToBluetoothPairingState(iDevice.BondState) });
						}
					}
					BluetoothDiscoveryComplete?.Invoke(this, devices);
				}
				break;
			}
		}
    }
}
