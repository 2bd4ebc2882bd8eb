/*
 * Connects to a paired Bluetooth barcode scanner over an RFCOMM serial socket and passes each line
 * it reads to the shared barcode handler. EnableScanning records the requested state. It then
 * either starts a connection through InitializeScanner and ConnectToScanner, starts a reader
 * thread on a socket that is already connected, or closes the socket to stop reading. ConnectAsync
 * runs off the caller's thread: it closes any previous socket, opens a new one and starts
 * ReadScanner, which reads lines until its socket is replaced, dropped or scanning is disabled.
 * Status changes go through one setter that raises ScannerStateChanged only when the value
 * differs, and lockerObject guards the connecting flag and socket teardown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DeliveryPlus.Core;
using Android.Bluetooth;
using Java.IO;
using Android.OS;
using DeliveryPlus.Core.Services;
using Console = System.Console;
using System.Collections.Generic;

namespace DeliveryPlus.Droid.Services
{
    internal class BluetoothScannerService : IScannerService
    {
        /// <summary>
        /// Serial Port Profile UUID, compared as text against each device's service UUIDs in
        /// GetAvailableDevices and ConnectAsync.
        /// </summary>
        public const string BluetoothSerialPortUUID = "00001101-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// Thread running ReadScanner; it is nulled when scanning stops or a reconnect begins,
        /// which lets EnableScanning start a new reader on a connected socket.
        /// </summary>
        private Thread _readingThread;
        /// <summary>
        /// Static, so all instances share it; it guards the double-checked set of isConnecting and
        /// the socket teardown in EnableScanning and ConnectAsync.
        /// </summary>
        private static readonly object lockerObject = new object();

        #region - Interface Implementation -

        #region - IScannerService -

        //=========================================================
        //- IsInitialized -
        //=========================================================
        public bool IsInitialized => CurrentSocket != null;

        //=========================================================
        //- CurrentScannerStatus -
        //=========================================================
        public ScanerState CurrentScannerStatus
        {
            get => _currentScannerStatus;
	        private set
            {
                // Equal values return early, so subscribers see each transition once; setting Busy
                // twice in a row raises one event.
                if (_currentScannerStatus == value)
                {
                    return;
                }

                _currentScannerStatus = value;

                ScannerStateChanged?.Invoke(value);
            }
        }
        /// <summary>
        /// Starts as NotAvailable until a bonded device has been selected.
        /// </summary>
        ScanerState _currentScannerStatus = ScanerState.NotAvailable;

        //=========================================================
        //- ScannerStateChanged -
        //=========================================================
        public event ScanerStateChangedCallback ScannerStateChanged;

        //=========================================================
        //- GetAvailableDevices -
        //=========================================================
        public List<ScannerDeviceData> GetAvailableDevices()
        {
            var retList = new List<ScannerDeviceData>();

            // Only bonded (paired) devices are listed; nothing here starts discovery.
            foreach (BluetoothDevice iDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                var deviceUuids = iDevice.GetUuids();
                // Devices whose UUIDs are not cached return null and are skipped.
                if (deviceUuids == null)
                {
                    continue;
                }

                foreach (var iUuid in deviceUuids)
                {
                    if (iUuid.ToString() != BluetoothSerialPortUUID)
                    {
                        continue;
                    }

                    retList.Add(
                            new ScannerDeviceData()
                            {
                                Name = iDevice.Name,
                                Address = iDevice.Address
                            });

                    // The break adds each device at most once, even if it lists the serial UUID
                    // more than once.
                    break;
                }
            }

            return retList;
        }

        //=========================================================
        //- EnableScanning -
        //=========================================================
        public void EnableScanning(bool state)
        {
            // Without a selected device the call does nothing and does not record the requested
            // state either.
            if (SelectedDevice != null)
            {
                // Recorded first because ConnectToScanner, ConnectAsync and the ReadScanner loop
                // all check it.
                RequestedScanState = state;

                if (state)
                {
                    // While a connection attempt is in progress nothing is started here; that
                    // attempt starts a reader itself if enabling is still requested when it
                    // connects.
                    if (!IsConnecting)
                    {
                        // InitializeScanner may already call ConnectToScanner, because
                        // RequestedScanState is true by now; the call below can then start a
                        // second thread, and SetIsConnecting lets only one of them proceed.
                        if (!IsInitialized)
                        {
                            InitializeScanner(SelectedDevice.Address);
                        }

						if(!IsConnected)
						{
							ConnectToScanner();
						}
						else
						{
							// A reader is started only if none is recorded; disabling clears the
							// field so that a later enable can start one.
							if(_readingThread == null)
							{
		                        _readingThread = new Thread(()=>
		                        {
		                            ReadScanner();
		                        });
		                        _readingThread.Start();
							}
						}
                    }
                }
                else
                {
                    // The lock keeps this teardown from interleaving with the teardown of the
                    // previous socket in ConnectAsync.
                    lock(lockerObject)
                    {
                        try                     
                        {
                            // Closing the socket below ends the reader's blocking read.
                            if(_readingThread != null)
                            {
                                _readingThread = null;
                                IsReading = false;
                            }

                            if (CurrentSocket != null && CurrentSocket.IsConnected)
                            {
                                // The socket is closed but stays in CurrentSocket, so
                                // IsInitialized remains true and a later enable goes straight to
                                // ConnectToScanner.
                                CurrentSocket.Close();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        //=========================================================
        //- InitializeScanner -
        //=========================================================
        public void InitializeScanner(string hardwareAddress)
        {
            // Does nothing when there is no adapter or Bluetooth is off, and the status is left
            // unchanged.
            if (BluetoothAdapter.DefaultAdapter != null && BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                if (!string.IsNullOrWhiteSpace(hardwareAddress))
                {
                    // Picks the bonded device whose address matches exactly; if none matches,
                    // SelectedDevice keeps its previous value.
                    foreach (BluetoothDevice iDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
                    {
                        if (iDevice.Address != hardwareAddress)
                        {
                            continue;
                        }

                        SelectedDevice = iDevice;
                        break;
                    }

                    // When enabling is requested it connects at once; otherwise it only reports
                    // Off for a known device, or NotAvailable if no device was ever selected.
                    if (RequestedScanState)
                    {
                        ConnectToScanner();
                    }
                    else
                    {
                        CurrentScannerStatus = SelectedDevice == null? ScanerState.NotAvailable: ScanerState.Off;
                    }
                }
            }
        }

        #endregion


        public void OnPause()
        {

        }

        public void OnResume()
        {

        }

        #endregion

        #region Private

		//=========================================================
        //- Connect To Scanner method to connect to the remote device -
        //=========================================================
        private void ConnectToScanner()
		{
			// Connecting runs on a new thread so the caller is not blocked; with the async lambda,
			// that thread can end at the first await while ConnectAsync carries on.
			if(SelectedDevice != null && RequestedScanState)
            {
                new Thread(async () => {
                    await ConnectAsync(SelectedDevice.Address);
                }).Start();
            }
            else
            {
                // Reports NotAvailable when there is no device or enabling is not requested.
                CurrentScannerStatus = ScanerState.NotAvailable;
            }
		}

        bool isConnecting;
        private bool IsConnecting => isConnecting;

        /// <summary>
        /// Double-checked under the lock, it returns true only to the caller that flips
        /// isConnecting from false to true, so overlapping ConnectAsync calls after the first
        /// return without doing anything.
        /// </summary>
        private bool SetIsConnecting()
        {
            bool retVal = false;

            if (!isConnecting)
            {
                lock (lockerObject)
                {
                    if (!isConnecting)
                    {
                        isConnecting = true;
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// A socket closed by EnableScanning stays assigned but reports not connected.
        /// </summary>
        bool IsConnected => CurrentSocket != null && CurrentSocket.IsConnected;

        /// <summary>
        /// The state last asked for through EnableScanning; the connecting and reading code check
        /// it before starting or continuing a reader.
        /// </summary>
        private bool RequestedScanState { get; set; }

        private bool IsReading { get; set; }

        //=========================================================
        //- SelectedDevice -
        //=========================================================
        public BluetoothDevice SelectedDevice { get; private set; } 
        
        //=========================================================
        //- CurrentSocket -
        //=========================================================
        private BluetoothSocket CurrentSocket { get; set; }

        //=========================================================
        //- AttachedScannerType -
        //=========================================================
        public ScannerType AttachedScannerType => ScannerType.Bluetooth;

        //=========================================================
        //- BluetoothScannerService -
        //=========================================================
        public BluetoothScannerService()
        {
            SelectedDevice = null;
            CurrentScannerStatus = ScanerState.NotAvailable;
            isConnecting = false;
	        RequestedScanState = false;
            CurrentSocket = null;
	        IsReading = false;
        }

        /// <summary>
        /// The finalizer closes a socket that is still connected when the service is collected.
        /// </summary>
        ~BluetoothScannerService()
        {
            if(_readingThread != null)
            {
                _readingThread = null;
            }

            if (CurrentSocket != null && CurrentSocket.IsConnected)
            {
                CurrentSocket.Close();
            }
        }

        //=========================================================
        //- Connect To Scanner method to connect from the remote device -
        //=========================================================
        private async Task ConnectAsync(string bluetoothAddress)
        {
            // Only the caller that wins SetIsConnecting goes on; the others return at once.
            if(SelectedDevice != null && SetIsConnecting())
            {
                // Any discovery still running is cancelled, since it slows RFCOMM connections.
                BluetoothAdapter.DefaultAdapter.CancelDiscovery();

                // The previous socket is closed and dropped and the reader reference cleared under
                // the lock; the old reader then finds that CurrentSocket differs from its own and
                // exits without touching the status.
                lock(lockerObject)
                 {
                    try
                    {
                        if(_readingThread != null)
                        {
                            _readingThread = null;
                            IsReading = false;
                        }

                        if(CurrentSocket != null)
                        {
                            CurrentSocket.Close();
                            CurrentSocket = null;
                        }
                    }
                    catch
                    {
                    }
                 }

				try
				{
	                Java.Util.UUID useThisUuid = null;
    	            // Prefers the serial port UUID; if it is absent, the first UUID the device
    	            // lists is used. A device whose UUIDs are not cached yet lists none, and the
    	            // serial port UUID is tried.
    	            foreach (var iUuid in SelectedDevice.GetUuids() ?? new Android.OS.ParcelUuid[0])
        	        {
						// For UUIDs listed as A, SPP, B: A is taken first, SPP then replaces it,
						// and B is skipped because a UUID is already set.
						if (iUuid.ToString() == BluetoothSerialPortUUID)
						{
		                    useThisUuid = iUuid.Uuid;
						}
						else if(useThisUuid == null)
						{
							useThisUuid = iUuid.Uuid;
						}
        	        }
					
	                CurrentSocket = SelectedDevice.CreateRfcommSocketToServiceRecord(useThisUuid ?? Java.Util.UUID.FromString(BluetoothSerialPortUUID));
				}
				catch (IOException ex)
				{
					System.Console.WriteLine("Create Socket Failed " + ex.Message);
                    // When socket creation fails, CurrentSocket stays null, so the connect step is
                    // skipped and isConnecting is still cleared below.
                    CurrentScannerStatus = ScanerState.NotAvailable;
	                CurrentSocket = null;
				}

				if (CurrentSocket != null)
				{ 
					try
					{
						// The blocking Connect runs on a pool thread; on success the status
						// becomes On and, if enabling is still requested, a fresh reader thread
						// starts.
						await Task.Run(() => {
							CurrentSocket.Connect();
							if (CurrentSocket.IsConnected)
							{
								CurrentScannerStatus = ScanerState.On;

								if (RequestedScanState == true)
								{
			                        _readingThread = new Thread(()=>
									{
			                            ReadScanner();
			                        });
			                        _readingThread.Start();
								}
							}
						});
					}
					catch (IOException ex)
					{
                        System.Console.WriteLine("Connect Async Failed " + ex.Message);
                        // Only IOException is caught here; the socket stays assigned, so
                        // IsInitialized stays true and a later enable retries through
                        // ConnectToScanner.
                        CurrentScannerStatus = ScanerState.NotAvailable;
					}
				}

                // Cleared once the attempt succeeds or fails with an IOException, so the next
                // ConnectAsync can run.
                isConnecting = false;
            }
        }

        /// <summary>
        /// Runs on the reader thread and loops for as long as its socket is the current one.
        /// </summary>
        private async void ReadScanner()
        {
            if (CurrentSocket != null && CurrentSocket.IsConnected)
            {
                // A reconnect closes this socket and replaces it; the new reader then owns the status.
                var readSocket = CurrentSocket;
	            IsReading = true;
                CurrentScannerStatus = ScanerState.On;

                try
                {
                    bool abortThread = false;

                    // Input is decoded as Windows-1252, a single-byte code page, so each byte read
                    // becomes one character.
                    var _reader = new System.IO.StreamReader(CurrentSocket.InputStream, System.Text.Encoding.GetEncoding("Windows-1252"));
                    string ReadLineBuffer = string.Empty;

                    try
                    {
                        // The loop ends when its socket drops or is replaced by a reconnect,
                        // scanning is disabled or an abort is seen; each pass handles one line
                        // from the scanner.
                        while (CurrentSocket == readSocket && readSocket.IsConnected && RequestedScanState == true && abortThread == false)
                        {
                            ReadLineBuffer = string.Empty;

                            // ReadLineAsync waits for a line ending; a null at the end of the
                            // stream counts as blank, and the loop then sleeps 10 ms before
                            // checking its conditions again.
                            ReadLineBuffer = await _reader.ReadLineAsync();
                            if (string.IsNullOrWhiteSpace(ReadLineBuffer) == false)
                            {
                                // Busy while the shared handler processes the barcode; the next
                                // line is not read until that handler completes.
                                CurrentScannerStatus = ScanerState.Busy;

                                await DeliveryPlus.Core.App.ProcessBarcode(ReadLineBuffer);

                                // Returns to On only if nothing changed the state while the
                                // barcode was processed.
                                if (CurrentScannerStatus == ScanerState.Busy)
                                {
                                    CurrentScannerStatus = ScanerState.On;
                                }
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        System.Console.WriteLine("ABORT THREAD");
                        abortThread = true;
                    }
                    catch (IOException)
                    {
                        // Any IOException leaves the loop, and the final status is then settled
                        // below.
                        if (CurrentSocket != null && CurrentSocket.IsConnected == false)
                        {
                            abortThread = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Other errors are logged, and this reader's own socket is closed rather than
                    // whatever CurrentSocket holds now.
                    System.Console.WriteLine("EXCEPTION : " + ex.Message);
                    if (readSocket.IsConnected)
                    {
                        readSocket.Close();
                    }
                }

                // Off when a device and socket remain, so a later enable can resume; otherwise
                // NotAvailable.
                if (CurrentSocket == readSocket)
                {
                    CurrentScannerStatus = SelectedDevice !=null && CurrentSocket != null ? ScanerState.Off : ScanerState.NotAvailable;
	                IsReading = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the device lookup again for the current address, which reconnects when enabling is
        /// requested or otherwise resets the status to Off.
        /// </summary>
        public void ResetScanner()
        {
            if (SelectedDevice != null)
            {
                InitializeScanner(SelectedDevice.Address);
            }
        }
    }
}
