/*
 * Development-only exception reporting to Slack through an HTTP forwarding service.
 * TestNetworkAvailability pings two hosts and sets the flags that gate everything else, so it must
 * run before any report is attempted. A report copies the newest log, the active save and a
 * screenshot to a network share, turns their paths into links and posts a formatted message. The
 * compiler removes calls to methods marked Conditional unless LANSALIX_DEVELOPMENT is defined.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace LansaLix.Logging
{
	[Serializable]
	public class SlackLogMessage
	{
		public string channel;
		public string text;
		public string username;
	}

	public static class SlackMessenger
	{
		/// <summary>
		/// While it stays at its default, which equals DEFAULT_BUILD_NUMBER, exception messages go
		/// out only in debug mode.
		/// </summary>
		public static string BuildNumber = "unknown";

		private const string DEFAULT_BUILD_NUMBER = "unknown";
		private const float FLOOD_WAIT_TIME = 5.0f;
		/// <summary>
		/// Negative infinity lets the first report pass the flood check.
		/// </summary>
		private static float _lastScreenshotTime = Mathf.NegativeInfinity;

		/// <summary>
		/// Both flags stay false until a ping succeeds; a reply other than Success leaves a flag as
		/// it was, and only an exception clears it.
		/// </summary>
		private static bool _luigiAvailable;
		private static bool _slackForwardServiceAvailable;
		/// <summary>
		/// Must be set before a report; if it is null, reading its save path throws inside
		/// SaveDataToLuigi's try, which skips the screenshot and marks the unset links as failed.
		/// </summary>
		public static SaveManager SaveManagerInstance { get; set; } = null;

		private struct SlackMessageData
		{
			public string screenshotURI;
			public string saveURI;
			public string logURI;
			public string exceptionMessage;

			public void SetAllStringsErrorMessage(string msg)
			{
				this.screenshotURI = msg;
				this.saveURI = msg;
				this.logURI = msg;
			}

			/// <summary>
			/// Keeps links already made, e.g. a log copied before a later step threw keeps its real
			/// link.
			/// </summary>
			public void SetAllUnsetStringsErrorMessage(string msg)
			{
				this.screenshotURI = !string.IsNullOrEmpty(screenshotURI) ? screenshotURI : msg;
				this.saveURI = !string.IsNullOrEmpty(saveURI) ? saveURI : msg;
				this.logURI = !string.IsNullOrEmpty(logURI) ? logURI : msg;
	}

			public string FormattedMessage => $":beetle: *Exception on build #{BuildNumber}* :beetle:\nHostname: _{SystemInfo.deviceName}_\nScreenshot: {screenshotURI}\nSave file: {saveURI}\nLog file: {logURI}\n```{exceptionMessage}```";

			public override string ToString()
			{
				return FormattedMessage;
			}
		}

		[Conditional("LANSALIX_DEVELOPMENT")]
		public static void TestNetworkAvailability()
		{
			// Each Send blocks for up to 150 ms, so this can stall the caller for about 300 ms
			// when neither host answers.
			var ping = new System.Net.NetworkInformation.Ping();
			try
			{
				IPAddress ip = new IPAddress(new byte[] { 203, 0, 113, 40 });
				PingReply pr = ping.Send(ip, 150);
				if (pr.Status == IPStatus.Success)
				{
					_luigiAvailable = true;
				}
			}
			catch
			{
				_luigiAvailable = false;
			}

			try
			{
				IPAddress ip = new IPAddress(new byte[] {203, 0, 113, 45});
				PingReply pr = ping.Send(ip, 150);

				if (pr.Status == IPStatus.Success)
				{
					_slackForwardServiceAvailable = true;
				}
			}
			catch
			{
				_slackForwardServiceAvailable = false;
			}
		}

		[Conditional("LANSALIX_DEVELOPMENT")]
		private static void SendSlackMessage(SlackLogMessage message, bool debugMode = false)
		{
			// In the editor a message goes out only in debug mode; the request is fire-and-forget
			// with no response handling.
			if (_slackForwardServiceAvailable && (!Application.isEditor || debugMode))
			{
				var messageJson = JsonUtility.ToJson(message);
				var request = new UnityWebRequest("http://203.0.113.45:5554");
				request.method = UnityWebRequest.kHttpVerbPOST;
				request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(messageJson));
				request.uploadHandler.contentType = "application/json";
				request.SendWebRequest();
			}
		}

		[Conditional("LANSALIX_DEVELOPMENT")]
		public static void TestSlackException()
		{
		}

		[Conditional("LANSALIX_DEVELOPMENT")]
		public static void SendSlackExceptionMessage(string exceptionMessage, string slackChannel = "hades-build", bool debugMode = false)
		{
			// && binds tighter than ||, so this reads !available || (default build && !debugMode):
			// an unavailable service blocks the message even in debug mode.
			if (!_slackForwardServiceAvailable || BuildNumber == DEFAULT_BUILD_NUMBER && !debugMode)
			{
				return;
			}

			// The return value is ignored; on failure the data holds error text in place of links
			// and is still sent.
			SaveDataToLuigi(out SlackMessageData messageData);
			messageData.exceptionMessage = exceptionMessage;
			SendSlackMessage(new SlackLogMessage { channel = slackChannel, text = messageData.FormattedMessage }, debugMode);
		}

		private static bool SaveDataToLuigi(out SlackMessageData messageData)
		{
			messageData = default;

			if (!_luigiAvailable)
			{
				messageData.SetAllStringsErrorMessage("save failed");
				return false;
			}

			// If exceptions come in too quickly, stop sending screenshots for a bit
			if (Time.time - _lastScreenshotTime < FLOOD_WAIT_TIME)
			{
				// Measured from the last successful screenshot, e.g. a report at 12.0 s after one
				// at 8.5 s falls within 5 s and copies nothing.
				messageData.SetAllStringsErrorMessage("suppressed due to flooding exceptions");
				return false;
			}
			
			try
			{
				string buildDate = $"\\\\203.0.113.40\\Web\\hades\\bugshots\\{BuildNumber}";
				string baseFilename = $"{buildDate}\\{SystemInfo.deviceName}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}";
				string screenFilePath = $"{baseFilename}.png";
				string logFilePath = $"{baseFilename}.log";
				string saveFilePath = $"{baseFilename}.json";

				messageData.logURI = "save failed";

				if (CopyLogToLuigi(logFilePath))
				{
					messageData.logURI = $@"http://{logFilePath.Substring(2).Replace(@"Web\", "").Replace('\\', '/')}";
				}

				// 
				// SAVE FILE
				// 

				string savePath = SaveManagerInstance.ActiveSavePath;
				// Copies only when a save exists and the share doesn't already hold a file of that
				// name.
				if (File.Exists(savePath) && !File.Exists(saveFilePath))
				{
					File.Copy(savePath, saveFilePath);
					messageData.saveURI = $@"http://{saveFilePath.Substring(2).Replace(@"Web\", "").Replace('\\', '/')}";
				}
				else
				{
					messageData.saveURI = "save failed";
				}


				// 
				// SCREENSHOT
				// 

				Directory.CreateDirectory(Path.GetDirectoryName(screenFilePath));
				ScreenCapture.CaptureScreenshot(screenFilePath);
				messageData.screenshotURI = $@"http://{screenFilePath.Substring(2).Replace(@"Web\", "").Replace('\\', '/')}";
				// Set only on success, so failed reports don't start a flood window.
				_lastScreenshotTime = Time.time;
				return true;
			}
			catch (Exception ex)
			{
				Log.Warning(LogGroups.Engine, $"Unable to save screenshot. Reason: {ex.Message}");
				messageData.SetAllUnsetStringsErrorMessage("save failed");
				return false;
			}
		}

		[Conditional("LANSALIX_DEVELOPMENT")]
		public static void CopyDeterminismLogToLuigi(string challengeId, string runId)
		{
			//skip on editor overlay because the unauthenticated network drive access is a problem
			//this log content is useful for debugging
			if (Application.isEditor) return;

			// Logs go to one folder per local day and challenge, with files named by run id, time
			// and device name.
			const string networkpath = @"\\203.0.113.40\Public\Projects\Hades\determinism_logs";
			string dailyPath = $@"{networkpath}\{DateTime.Now.ToString("yyyy-MM-dd")}_{challengeId}";
			string runLogFile = $"{runId}_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}_{SystemInfo.deviceName}.log";
			string logFilePath = $@"{dailyPath}\{runLogFile}";

			Log.Verbose(LogGroups.Gameplay, $"Copying determinism log to: {logFilePath}");
			// The result is ignored; a failure shows up only as the warning logged in
			// CopyLogToLuigi.
			CopyLogToLuigi(logFilePath);
		}

		private static bool CopyLogToLuigi(string targetLogFilePath)
		{
			try
			{
				if (!_luigiAvailable) return false;

				string dailyPath = System.IO.Path.GetDirectoryName(targetLogFilePath);

				if (!Directory.Exists(dailyPath))
				{
					Directory.CreateDirectory(dailyPath);
				}

				FileInfo lastLogFile = null;
				const string tlgLogPath = "debug-logs";
				string logDir = Path.Combine(Application.persistentDataPath, tlgLogPath);
				if (Directory.Exists(logDir))
				{
					FileInfo[] logFiles = new DirectoryInfo(logDir)?.GetFiles();
					if (logFiles != null && logFiles.Length != 0)
					{
						// Newest files come first, so First picks the latest .log; if no file ends
						// in .log, First throws and the catch returns false.
						lastLogFile = logFiles
							.OrderByDescending(f => f.LastWriteTime)
							.Where(f => f.Name.EndsWith(".log"))
							?.First();
					}
				}

				if (lastLogFile != null)
				{
					// File.Copy does not overwrite, so an existing target throws and is reported
					// through the catch.
					File.Copy(lastLogFile.FullName, targetLogFilePath);
					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				Log.Warning(LogGroups.Engine, $"Unable to copy log. Reason: {ex.Message}");
				return false;
			}
		}
	}
}
