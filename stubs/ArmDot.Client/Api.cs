// Stand-in for ArmDot.Client: the licence library's calls that LicenseChecker makes; no licence file or code passes its check here.
using System;
using System.Collections.Generic;

namespace ArmDot.Client
{
	public static class Api
	{
		public const int Ok = 0;
		public const int NotInitialized = -1;
		public const int Refused = -2;

		private static Dictionary<int, string> _container;

		public static int Initialize()
		{
			_container = new Dictionary<int, string>();
			return Ok;
		}

		/// <summary>
		/// No licence can be verified without the library's keys, so every file is refused.
		/// </summary>
		public static int CheckFile(int selection)
		{
			return _container == null ? NotInitialized : Refused;
		}

		public static int Validate(string code)
		{
			return _container == null ? NotInitialized : Refused;
		}

		public static bool HaveRights()
		{
			return false;
		}

		/// <summary>
		/// A refused licence has no expiry date of its own.
		/// </summary>
		public static DateTime Expiry
		{
			get { return DateTime.MinValue; }
		}

		public static string GetInfo(int i)
		{
			string info;
			return _container != null && _container.TryGetValue(i, out info) ? info : string.Empty;
		}

		public static int RegisterInfo(int i, string info)
		{
			if (_container == null)
			{
				return NotInitialized;
			}
			_container[i] = info;
			return Ok;
		}

		public static void Close()
		{
			_container = null;
		}
	}
}
