/*
 * Sends each message to up to three sinks: the Unity console when debug is set, the UI Text in
 * textBox when one is assigned, and the file named by file when it is non-empty. Setting enable to
 * false stops both writing and clearing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

namespace Telvelix
{
	public static class TelvelixLog
	{
		public enum TelvelixLogType { Info, Error, Exception, Warning }
		
		public static bool enable = true; 
		public static bool debug = true; 
		
		public static Text textBox;
		public static string file;	
		public static string url;	
		
		public static void Write(object msg, TelvelixLogType type = TelvelixLogType.Info, bool alert = false, bool quit = false) 
		{
			if (!enable || msg == null) return;
			
			var stxt = msg.ToString();
			
			if (TelvelixLog.debug) 
			{
				switch(type)
				{
				case TelvelixLogType.Error:
					UnityEngine.Debug.LogError(msg);
					break;
				case TelvelixLogType.Exception:
					// Anything other than an Exception is logged as an error.
					if (msg is Exception) UnityEngine.Debug.LogException((Exception)msg);
					else UnityEngine.Debug.LogError(msg);
					break;
				case TelvelixLogType.Info:
					UnityEngine.Debug.Log(msg);
					break;
				case TelvelixLogType.Warning:
					UnityEngine.Debug.LogWarning(msg);
					break;
				};
			}
			
			// Text goes to the box and the file as is, with no newline added between messages.
			if (textBox) textBox.text += stxt;
			
			if (!string.IsNullOrEmpty(file))
			{
				try
				{
					// File errors are swallowed, so a failed write does not reach the caller.
					File.AppendAllText(file, stxt);
				}
				catch(System.Exception)
				{
				}
			}
		}

		public static void Error(object msg, bool alert = false, bool quit = false)
		{
			Write(msg, TelvelixLogType.Error);
		}
		
		public static void Exception(object msg, bool alert = false, bool quit = false)
		{
			Write(msg, TelvelixLogType.Exception);
		}
		
		public static void Clear()
		{
			if (!enable) return;

			if (debug) UnityEngine.Debug.ClearDeveloperConsole();
			
			if (textBox) textBox.text = string.Empty;
			
			if (!string.IsNullOrEmpty(file))
			{
				try
				{
					// Clearing deletes the log file, and the next Write creates it again through
					// AppendAllText.
					File.Delete(file);
				}
				catch(System.Exception)
				{
				}
			}
		}
	}
}
