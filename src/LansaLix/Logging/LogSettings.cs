/*
 * Asset holding the log groups to use as flags, a log level, and whether to write logs to a file
 * in a directory under Application.persistentDataPath.
 */
using UnityEngine;

namespace LansaLix.Logging
{
	[System.Serializable, CreateAssetMenu(menuName = "LansaLix/Log Settings")]
	public class LogSettings : ScriptableObject
	{
		[EnumFlag]
		public LogGroups            LogGroups;
		public LogLevel             LogLevel;

		public bool                 LogToFile;
		[Tooltip("Directory under Application.persistentDataPath")]
		public string               LogFileDir = "debug-logs-editor";
	}
}
