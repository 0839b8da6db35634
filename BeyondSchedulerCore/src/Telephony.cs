/*
 * Powers the phone's cellular radio up or down through TAPI, either through a long-lived instance
 * or through the two static flight-mode helpers, which each build a fresh instance and set
 * PhoneEnabled once. The constructor opens a TAPI session, scans each line device's capabilities
 * for the one named "Cellular Line", and opens that line, leaving both handles in fields.
 * PhoneEnabled reads or changes the equipment state of that line handle and registers or
 * unregisters it with the network. Dispose or the finalizer closes the line and then shuts down
 * the session.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace symenia.Mobile.BeyondScheduler
{
	/// <summary>
	/// Wrapper around the WinMobile Telephony driver .DLL
	/// </summary>
	public class Telephony : IDisposable
	{
		/// <summary>
		/// TAPI session handle from lineInitializeEx; it must outlive hLine and is released last in
		/// Dispose.
		/// </summary>
		IntPtr hLineApp;
		/// <summary>
		/// Handle of the opened cellular line; every equipment and registration call goes through
		/// it.
		/// </summary>
		IntPtr hLine;

		[DllImport("coredll", SetLastError=true)] 
		internal static extern IntPtr GetModuleHandle(string lpModuleName); 

		[DllImport("coredll", SetLastError=true)] 
		internal static extern int lineInitializeEx(out IntPtr lphLineApp, 
			IntPtr hInstance, int lpfnCallback, string lpszFriendlyAppName, 
			out int lpdwNumDevs, ref int lpdwAPIVersion, 
			ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);

		[DllImport("coredll", SetLastError=true)]
		internal static extern int lineShutdown(IntPtr hLineApp);

		[DllImport("coredll", SetLastError=true)]
		internal static extern int lineGetDevCaps(IntPtr hLineApp, int dwDeviceID,
			int dwAPIVersion, int dwExtVersion, byte[] lpLineDevCaps);

		[DllImport("coredll", SetLastError=true)]
		internal static extern int lineOpen(IntPtr hLineApp, int dwDeviceID,
			out IntPtr lphLine, int dwAPIVersion, int dwExtVersion, 
			int dwCallbackInstance, LINECALLPRIVILEGE dwPrivileges, 
			LINEMEDIAMODE dwMediaModes, IntPtr lpCallParams);

		[DllImport("coredll", SetLastError=true)]
		internal static extern int lineClose(IntPtr hLine);

		/// <summary>
		/// These radio and registration calls come from cellcore rather than coredll, and each
		/// takes the line handle opened in the constructor.
		/// </summary>
		[DllImport("cellcore", SetLastError=true)]
		internal static extern int lineSetEquipmentState(IntPtr hLine, 
			LINEEQUIPSTATE dwState);

		[DllImport("cellcore", SetLastError = true)]
		internal static extern int lineGetEquipmentState(IntPtr hLine, 
			out LINEEQUIPSTATE lpdwState, out LINERADIOSUPPORT lpdwRadioSupport);

		[DllImport("cellcore", SetLastError = true)]
		internal static extern int lineRegister(IntPtr hLine, 
			LINEREGMODE dwRegisterMode, string lpszOperator, int dwOperatorFormat);

		[DllImport("cellcore", SetLastError = true)]
		internal static extern int lineUnregister(IntPtr hLine);

		/// <summary>
		/// Turn flight mode on
		/// </summary>
		public static void TurnFlightModeOn()
		{
			using (Telephony phone = new Telephony())
				phone.PhoneEnabled = false;
		}

		/// <summary>
		/// Turn flight mode off
		/// </summary>
		public static void TurnFlightModeOff()
		{
			using (Telephony phone = new Telephony())
				phone.PhoneEnabled = true;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Telephony()
		{
			int dwNumDevs;
			// Passed by ref, so lineInitializeEx can replace it with the negotiated version, which
			// lineOpen then receives.
			int dwAPIVersion = 0x00020000;
			LINEINITIALIZEEXPARAMS param = new LINEINITIALIZEEXPARAMS();

			// TAPI reads dwTotalSize to learn how much of the struct the caller supplied, so it
			// must be set before the call.
			param.dwTotalSize = Marshal.SizeOf(param);
			param.dwOptions = LINEINITIALIZEEXOPTION.USEEVENT;

			lineInitializeEx(out hLineApp, Telephony.GetModuleHandle(null),
				0, "MobileScheduler", out dwNumDevs, ref dwAPIVersion,
				ref param);

			// Get the line with the cell radio
			int deviceID = 0;
			for (int i = 0; i < dwNumDevs; i++) {
				// LINEDEVCAPS has 51 int fields, so the buffer is 204 + 256 = 460 bytes, with the
				// extra room holding the variable-length strings that follow the fixed part.
				byte[] data = new byte[Marshal.SizeOf(typeof(LINEDEVCAPS)) + 256];
				// Writes the buffer length into dwTotalSize at offset 0 so the driver knows how
				// much it may fill.
				BitConverter.GetBytes(data.Length).CopyTo(data, 0);
				lineGetDevCaps(hLineApp, i, 0x00020000, 0, data);

				// dwLineNameSize is the ninth int field, at byte 8 × 4 = 32, and dwLineNameOffset
				// follows at 36; both count bytes from the start of the buffer.
				int idSz = BitConverter.ToInt32(data, 32);
				int idOffset = BitConverter.ToInt32(data, 36);
				// The size is a byte count, so UTF-16 decoding turns, for example, 28 bytes into
				// 14 characters.
				string idName = System.Text.Encoding.Unicode.GetString(
					data, idOffset, idSz);

				// Cuts the name at the first null character so that a terminated name compares
				// equal to the literal below.
				int idx = idName.IndexOf('\0');
				if (idx > -1)
					idName = idName.Substring(0, idx);
					
				if (idName == "Cellular Line") {
					deviceID = i;
					break;
				}
			}


			lineOpen(hLineApp, deviceID, out hLine, dwAPIVersion, 0, 0, 
				LINECALLPRIVILEGE.NONE, LINEMEDIAMODE.INTERACTIVEVOICE, IntPtr.Zero);
		}

		/// <summary>
		/// Turn the phone on or off
		/// </summary>
		public bool PhoneEnabled {
			get {
				LINEEQUIPSTATE eqState;
				LINERADIOSUPPORT radioSupport;

				lineGetEquipmentState(hLine, out eqState, out radioSupport);
				// Only FULL counts as enabled, so RXONLY, TXONLY, NOTXRX and MINIMUM all read as
				// false.
				return eqState == LINEEQUIPSTATE.FULL;
			}

			set {
				if (value) {
					// The radio is powered to FULL before registering, since registration needs a
					// working transmitter.
					lineSetEquipmentState(hLine, LINEEQUIPSTATE.FULL);
					lineRegister(hLine, LINEREGMODE.AUTOMATIC, null, 0);
				} else {
					// Unregisters while the radio is still powered, then drops it to MINIMUM.
					lineUnregister(hLine);
					lineSetEquipmentState(hLine, LINEEQUIPSTATE.MINIMUM);
				}
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~Telephony()
		{
			Dispose(false);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">Dispose</param>
		protected void Dispose(bool disposing)
		{
			// Each handle is zeroed after release, so a second Dispose or the later finalizer does
			// nothing.
			if (this.hLine != IntPtr.Zero) {
				lineClose(this.hLine);
				this.hLine = IntPtr.Zero;
			}
			
			// The line is closed first, because it was opened under this session.
			if (this.hLineApp != IntPtr.Zero) {
				lineShutdown(this.hLineApp);
				this.hLineApp = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Resources are already released, so the finalizer no longer needs to run.
			GC.SuppressFinalize(this);
		}

		#region Structures/enums

		/// <summary>
		/// Kept only for its size, which the constructor uses for the device-capabilities buffer;
		/// its fields are read by byte offset.
		/// </summary>
		public struct LINEDEVCAPS {
			public int dwTotalSize;
			public int dwNeededSize;
			public int dwUsedSize;
			public int dwProviderInfoSize;
			public int dwProviderInfoOffset;
			public int dwSwitchInfoSize;
			public int dwSwitchInfoOffset;
			public int dwPermanentLineID;
			public int dwLineNameSize;
			public int dwLineNameOffset;
			public int dwStringFormat;
			public int dwAddressModes;
			public int dwNumAddresses;
			public int dwBearerModes;
			public int dwMaxRate;
			public int dwMediaModes;
			public int dwGenerateToneModes;
			public int dwGenerateToneMaxNumFreq;
			public int dwGenerateDigitModes;
			public int dwMonitorToneMaxNumFreq;
			public int dwMonitorToneMaxNumEntries;
			public int dwMonitorDigitModes;
			public int dwGatherDigitsMintimeout;
			public int dwGatherDigitsMaxTimeout;
			public int dwMedCtlDigitMaxListSize;
			public int dwMedCtlMediaMaxListSize;
			public int dwMedCtlToneMaxListSize;
			public int dwMedCtlCallStateMaxListSize;
			public int dwDevCapFlags;
			public int dwMaxNumActiveCalls;
			public int dwAnswerMode;
			public int dwRingModes;
			public int dwLineStates;
			public int dwUUIAcceptSize;
			public int dwUUIAnswerSize;
			public int dwUUIMakeCallSize;
			public int dwUUIDropSize;
			public int dwUUISendUserUserInfoSize;
			public int dwUUICallInfoSize;
			public int dwNumTerminals;
			public int dwTerminalCapsSize;
			public int dwTerminalCapsOffset;
			public int dwTerminalTextEntrySize;
			public int dwTerminalTextSize;
			public int dwTerminalTextOffset;
			public int dwDevSpecificSize;
			public int dwDevSpecificOffset;
			public int dwLineFeatures;
			public int dwSettableDevStatus;
			public int dwDeviceClassesSize;
			public int dwDeviceClassesOffset;
		}

		public struct LINEDIALPARAMS {
			public int dwDialPause;
			public int dwDialSpeed;
			public int dwDigitDuration;
			public int dwWaitForDialtone;
		}

		internal enum LINECALLPRIVILEGE : int {
			NONE		= 0x00000001,
			MONITOR		= 0x00000002,
		}

		/// <summary>
		/// Passed directly to lineSetEquipmentState and returned by lineGetEquipmentState;
		/// PhoneEnabled uses only MINIMUM and FULL.
		/// </summary>
		internal enum LINEEQUIPSTATE : int {
			MINIMUM		= 0x01,
			RXONLY		= 0x02,
			TXONLY		= 0x03,
			NOTXRX		= 0x04,
			FULL		= 0x05,
		}
		[Flags]
		internal enum LINEMEDIAMODE : int {
			INTERACTIVEVOICE = 0x00000004,
		}
		internal enum LINEREGMODE : int {
			AUTOMATIC	= 0x00000001,
		}
		
		internal enum LINERADIOSUPPORT : int {
			OFF = 0x1,
			ON  = 0x2,
			UNKNOWN = 0x3
		}

		/// <summary>
		/// The constructor selects USEEVENT, so TAPI signals through an event rather than a
		/// callback, and lineInitializeEx receives 0 for the callback.
		/// </summary>
		public enum LINEINITIALIZEEXOPTION : int {
			USECOMPLETIONPORT	= 0x00000003,
			USEEVENT			= 0x00000002,
			USEHIDDENWINDOW		= 0x00000001,
		}

		public struct LINEINITIALIZEEXPARAMS {
			public int dwTotalSize;
			public int dwNeededSize;
			public int dwUsedSize;
			public LINEINITIALIZEEXOPTION dwOptions;
			public IntPtr handle;
			public int dwCompletionKey;
		}
		
		#endregion
	}
}
