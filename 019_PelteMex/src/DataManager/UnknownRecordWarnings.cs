using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace DataManager
{
	/// <summary>
	/// Batches warnings for unknown VFAT record type IDs seen while parsing a file,
	/// so that one log line is written per distinct type instead of one per record.
	/// </summary>
	internal sealed class UnknownRecordWarnings
	{
		internal const int LegacySettingsButtonObjectType = 1036;

		private readonly ILogger _logger;
		private readonly string _fileName;
		private readonly Dictionary<int, int> _countsByObjectType = new Dictionary<int, int>();

		internal UnknownRecordWarnings(ILogger logger, string fileName)
		{
			_logger = logger;
			_fileName = fileName;
		}

		internal void Add(int objectTypeID)
		{
			// A missing key leaves count at 0, so the first sighting stores 1.
			_countsByObjectType.TryGetValue(objectTypeID, out int count);
			_countsByObjectType[objectTypeID] = count + 1;
		}

		/// <summary>
		/// Emits one log line per distinct unknown objectTypeID found in the file.
		/// Type 1036 (LegacySettingsButtonObjectType) is a known legacy type,
		/// so it is logged at Debug level. All other unknown types are logged
		/// as warnings.
		/// </summary>
		internal void LogSummary()
		{
			// Order of lines follows dictionary enumeration, not the order records were seen;
			// nothing is logged if no record was added.
			foreach (KeyValuePair<int, int> kvp in _countsByObjectType)
			{
				LogLevel level = (kvp.Key == LegacySettingsButtonObjectType) ? LogLevel.Debug : LogLevel.Warning;
				// Counts are not cleared after logging, so a second call repeats the same lines.
				_logger.Log(level, "LoadFile: ignored {IgnoredCount} unknown record(s) of type {ObjectTypeID} in {FileName}", kvp.Value, kvp.Key, _fileName);
			}
		}
	}
}
