using System;
using System.Globalization;
using System.Resources;

namespace PelteMex.Atom
{
	/// <summary>
	/// Provides access to the "now" date and time stamp with appropriate localization.
	/// </summary>
	/// <remarks>
	/// Provides access to the current date and time in friendly format for display and PAT computations.
	/// </remarks>
	public static class DateAndTime
	{
		static ResourceManager _resMgr;

		/// <summary>Current date in the culture's short date format.</summary>
		public static string Date => DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
		/// <summary>Current day of week.</summary>
		public static string Day => DayString(DateTime.Now.DayOfWeek);

		/// <summary>
		/// Looks up the localized day name using the English enum name as the resource key, so the
		/// resource set must hold one entry per DayOfWeek name.
		/// </summary>
		public static string DayString(DayOfWeek dow)
		{
			return Resources.GetString(dow.ToString(), System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>Current month: January, February, ...</summary>
		public static string Month => MonthString(DateTime.Now.Month);

		/// <summary>
		/// Takes a 1-based month number; anything outside 1 to 12 returns null rather than
		/// throwing.
		/// </summary>
		public static string MonthString(int num)
		{
			if (num < 1 || num > 12)
				return null;
			string[] months = new string[] {
				"January",
				"February",
				"March",
				"April",
				"May",
				"June",
				"July",
				"August",
				"September",
				"October",
				"November",
				"December"
			};
			// Converts to a 0-based index, so 1 maps to "January" and 12 to "December".
			--num;
			return Resources.GetString(months[num], System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>Current year</summary>
		public static int Year => DateTime.Now.Year;
		/// <summary>Current hour 0-23</summary>
		public static int Hour => DateTime.Now.Hour;
		/// <summary>Current minute 0-59</summary>
		public static int Minute => DateTime.Now.Minute;

		/// <summary>
		/// Created on first use and then reused; this lazy check has no lock, so two threads racing
		/// here may each build a manager.
		/// </summary>
		private static ResourceManager Resources
		{
			get
			{
				if (_resMgr == null)
				{
					_resMgr = new ResourceManager("PelteMex.AtlasCore.NetStandard.Atom.Res", typeof(PelteMex.AtlasCore.NetStandard.Atom.Res).Assembly);
				}
				return _resMgr;
			}
		}
	}
}
