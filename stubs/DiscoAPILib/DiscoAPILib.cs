// Stand-in for the DiscoAPILib COM library: the diagnostic adapter is a device; this plain stand-in reports the
// adapter named by its arguments as present and gives an id made from that name.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DiscoAPILib
{
	public enum DeviceOpenMode { DEVICE_OPEN_MODE_EX_WITH_VIRTUAL_CHANNEL_SUPPORT }

	public enum DeviceUpdateMode { DEVICE_UPDATE_MODE_NONE }

	public interface IDevice
	{
		bool InitEx(ref string port, ref string deviceName, DeviceOpenMode openMode, DeviceUpdateMode updateMode);
		byte[] GUID { get; }
		void Uninit();
	}

	public class CoDiscoAPIClass : IDevice
	{
		public byte[] GUID { get; private set; }

		public bool InitEx(ref string port, ref string deviceName, DeviceOpenMode openMode, DeviceUpdateMode updateMode)
		{
			if (string.IsNullOrEmpty(port)) return false;
			using (var md5 = MD5.Create()) GUID = md5.ComputeHash(Encoding.UTF8.GetBytes(port + deviceName));
			return true;
		}

		public void Uninit() { GUID = null; }
	}
}
