/*
 * Gets the current time from an NTP server over UDP and returns it as a local DateTime.
 * GetOnlineDateTime calls GetOnlineTime with the serialized server name. GetOnlineTime first uses
 * ResolveTest to check that the name resolves within 2 seconds, then sends one 48-byte request and
 * reads the reply into the same buffer. Any failure yields -1, which GetOnlineDateTime turns into
 * DateTime.MinValue.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;

public class TimeManager : SingletonBehaviour<TimeManager>
{
	[SerializeField] string ntpServer = "pool.ntp.org";

	public DateTime GetOnlineDateTime()
    {
        double serverTime = GetOnlineTime(ntpServer);

        // Both the unresolved path and the exception path return -1, so any non-positive value is
        // treated as failure.
        if (serverTime <= 0)
        {
            return DateTime.MinValue;
        }

		// serverTime is a count of milliseconds from the UTC epoch built here, so adding it gives
		// UTC, which is then converted to local time.
		DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)serverTime);
        return dt.ToLocalTime();

    }

	public static double GetOnlineTime(string server)
	{

		try
		{

			bool reacheable = ResolveTest(server, 2000);

			if (reacheable) {
				//Create an instance of a socket to NTP (network time protocol) server
				var ntpData = (new byte[48]);
				//Attach the protocol flag to the first byte of the array
				ntpData[0] = 0x1B;  // 27


				//Get a known NTP ip address
				IPAddress[] addresses = Dns.GetHostAddresses(server);


				// Released on leaving the block, also when the send or receive throws.
				using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.Connect(new IPEndPoint(addresses[0], 123));

				socket.ReceiveTimeout = 2000;
				socket.Send(ntpData);
				socket.Receive(ntpData);
				socket.Close();


				// Bytes 40–43 form the whole seconds and bytes 44–47 the fraction of a second,
				// each read most significant byte first.
				ulong intPart = ((ulong)ntpData[40] << 24) | ((ulong)ntpData[41] << 16) | ((ulong)ntpData[42] << 8) | (ulong)ntpData[43];
				ulong fractPart = ((ulong)ntpData[44] << 24) | ((ulong)ntpData[45] << 16) | ((ulong)ntpData[46] << 8) | (ulong)ntpData[47];

				// The fraction is converted to milliseconds by dividing by 2^32. For example, a
				// fraction of 0x80000000 adds 500 ms.
				return (intPart * 1000.0) + (fractPart * 1000.0 / 0x100000000L);
			} else {
				return -1;
			}
		}
		catch(Exception e)
		{
			Debug.Log("Could not get NTP time from "+server+" =/\n" + e);
		}

		return -1;
	}


	public static bool ResolveTest(string hostNameOrAddress, int millisecond_time_out)
	{

		/////////////BEGIN: ASYNCHRONIK ERSTELLEN "BEGINGETHOSTENTRY"
		IAsyncResult hostEntryAsyncResult = null;




		// Waits up to the timeout for the lookup to finish. True means only that it finished in
		// time. A failed lookup then throws from GetHostAddresses, the catch logs it, and -1 is
		// returned.
		hostEntryAsyncResult = Dns.BeginGetHostEntry(hostNameOrAddress, null, null);


		/////////////WARTEN AUF ERFOLG ODER TIMEOUT DURCH "ASYNCWAITHANDLE.WAITONE"
		bool isSuccess = hostEntryAsyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(millisecond_time_out), true);


		//Check for success.
		if (!isSuccess)
		{
			return false;
		}


		return true;
	}



}
