/*
 * Sends progress and messages to the main form and to the log. Note, Red, Warn, Error, Debug and
 * Unhandled each pass text to DisplayMsg, which adds a type prefix and a timestamp and appends the
 * line to the txtStatus box through LogMainWindow; each helper then writes to clsLog. Form access
 * mostly goes through MainForm.Invoke, so these methods can be called from background work, and
 * most of them return quietly when LogToWindow is false or MainForm is null. ShowSyncStatus and
 * HideSyncStatus bracket a run: the first resets UserAbort, disables the run, update and
 * force-download controls and shows the status group, and the second reverses those changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BackgroundProcessor;

namespace BackgroundProcessor
{
	public abstract class clsDisplay
	{
		public const string ClassName = "clsDisplay";

		/// <summary>
		/// Selects the prefix that DisplayMsg puts in front of a line. None has no case in the
		/// switch, so its text gets only the timestamp.
		/// </summary>
		public enum MessageType : byte
		{
			None = 0, Note = 1, Red = 2, Warn = 10, Error = 11, Debug = 12, Unhandled = 13
		}

		/// <summary>
		/// Reset to false by ShowSyncStatus each time a status display starts.
		/// </summary>
		public static bool UserAbort = false;
		/// <summary>
		/// Win32 menu flags passed to RemoveMenu; MF_BYPOSITION makes the position argument a
		/// zero-based index into the menu.
		/// </summary>
		private const int MF_BYPOSITION = 0x400;
		private const int MF_REMOVE = 0x1000;
		private const int MF_DISABLED = 0x2;

		/// <summary>
		/// Window and menu handles are passed as int, which is why callers use ToInt32 on the
		/// IntPtr values.
		/// </summary>
		[DllImport("user32.Dll")]
		public static extern IntPtr RemoveMenu(int hMenu, int nPosition, int wFlags);
		[DllImport("User32.Dll")]
		public static extern IntPtr GetSystemMenu(int hWnd, bool bRevert);
		[DllImport("User32.Dll")]
		public static extern IntPtr GetMenuItemCount(int hMenu);
		[DllImport("User32.Dll")]
		public static extern IntPtr DrawMenuBar(int hwnd);

		/// <summary>
		/// When false, screen output is skipped, but the clsLog calls in Note, Warn and the other
		/// message helpers still run.
		/// </summary>
		public static bool LogToWindow = true;

		/// <summary>
		/// Sets the cursor directly, with no Invoke and no null check, so it must be called on the
		/// UI thread while MainForm exists.
		/// </summary>
		public static void Hourglass(bool DoShow)
		{
			if (DoShow)
			{
				clsObjects.MainForm.Cursor = Cursors.WaitCursor;
			}
			else
			{
				clsObjects.MainForm.Cursor = Cursors.Default;
			}
		}

		public static void ShowBalloon(string Msg, string Title, int Timeout, System.Windows.Forms.ToolTipIcon aIcon)
		{
			// Show up ugly ballon message in taskbar

			try
			{
				if (string.IsNullOrEmpty(Msg))
					return;

				// The message is logged before the form check, so it reaches the log even when no
				// window exists.
				clsLog.LogAdd("Balloon - " + Msg);

				if (clsObjects.MainForm == null)
					return;

				// Invoke runs the delegate on the form's UI thread and blocks until it finishes.
				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					clsObjects.MainForm.notifyIcon.ShowBalloonTip(Timeout, Title, Msg, aIcon);
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "ShowBalloon");
			}
		}

		/// <summary>
		/// Because Invoke is synchronous, ReturnValue is assigned before the method returns. It
		/// stays false when there is no form or when the call fails.
		/// </summary>
		public static bool IsFullDownloadSync()
		{
			// Reads whether the user checked the force download option

			bool ReturnValue = false;

			try
			{
				if (clsObjects.MainForm == null)
					return ReturnValue;

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					ReturnValue = clsObjects.MainForm.chkForceDownload.Checked;
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "IsFullDownloadSync");
			}

			return ReturnValue;
		}

		/// <summary>
		/// A null or empty argument leaves that label unchanged, while passing "-" clears it. For
		/// example, ("Uploading", null, "-", "") sets label 1 to "Uploading", leaves labels 2 and 4
		/// alone and blanks label 3.
		/// </summary>
		public static void SetSyncStatus(string Line1, string Line2, string Line3, string Line4)
		{
			try
			{
				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					if (!string.IsNullOrEmpty(Line1))
						clsObjects.MainForm.lblSyncStatus1.Text = Line1;
					if (!string.IsNullOrEmpty(Line2))
						clsObjects.MainForm.lblSyncStatus2.Text = Line2;
					if (!string.IsNullOrEmpty(Line3))
						clsObjects.MainForm.lblSyncStatus3.Text = Line3;
					if (!string.IsNullOrEmpty(Line4))
						clsObjects.MainForm.lblSyncStatus4.Text = Line4;

					if (clsObjects.MainForm.lblSyncStatus1.Text == "-")
						clsObjects.MainForm.lblSyncStatus1.Text = "";
					if (clsObjects.MainForm.lblSyncStatus2.Text == "-")
						clsObjects.MainForm.lblSyncStatus2.Text = "";
					if (clsObjects.MainForm.lblSyncStatus3.Text == "-")
						clsObjects.MainForm.lblSyncStatus3.Text = "";
					if (clsObjects.MainForm.lblSyncStatus4.Text == "-")
						clsObjects.MainForm.lblSyncStatus4.Text = "";

					// Refresh repaints each label immediately instead of waiting for a normal
					// paint message.
					clsObjects.MainForm.lblSyncStatus1.Refresh();
					clsObjects.MainForm.lblSyncStatus2.Refresh();
					clsObjects.MainForm.lblSyncStatus3.Refresh();
					clsObjects.MainForm.lblSyncStatus4.Refresh();
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "SetSyncStatus");
			}
		}

		public static void ShowSyncStatus(string AbortButtonText)
		{
			try
			{
				// UserAbort is reset before the LogToWindow and form checks, so it is cleared even
				// when nothing is shown.
				UserAbort = false;

				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				// ClearSyncStatus makes its own Invoke, so the labels are blank before the
				// controls are changed.
				ClearSyncStatus();

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					clsObjects.MainForm.cmdRunBackground.Enabled = false;
					clsObjects.MainForm.cmdInstallUpdate.Enabled = false;
					clsObjects.MainForm.chkForceDownload.Enabled = false;
					clsObjects.MainForm.cmdSyncAbort.Text = AbortButtonText;
					// An empty AbortButtonText hides the abort button.
					clsObjects.MainForm.cmdSyncAbort.Visible = !string.IsNullOrEmpty(clsObjects.MainForm.cmdSyncAbort.Text);

					clsObjects.MainForm.groupSyncStatus.Visible = true;
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "ShowSyncStatus");
			}
		}

		public static void HideSyncStatus()
		{
			try
			{
				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				// The labels are cleared first, so the next ShowSyncStatus starts with blank
				// lines.
				ClearSyncStatus();

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					clsObjects.MainForm.cmdRunBackground.Enabled = true;
					clsObjects.MainForm.cmdInstallUpdate.Enabled = true;
					clsObjects.MainForm.chkForceDownload.Enabled = true;
					clsObjects.MainForm.groupSyncStatus.Visible = false;
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "HideSyncStatus");
			}
		}

		public static void ClearSyncStatus()
		{
			try
			{
				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					clsObjects.MainForm.lblSyncStatus1.Text = "";
					clsObjects.MainForm.lblSyncStatus2.Text = "";
					clsObjects.MainForm.lblSyncStatus3.Text = "";
					clsObjects.MainForm.lblSyncStatus4.Text = "";
				});
			}
			catch (Exception e)
			{
				Unhandled(e, "clsDisplay - " + "ClearSyncStatus");
			}
		}

		public static void BlankLine()
		{
			// Goes straight to LogMainWindow because DisplayMsg drops empty text. The blank line
			// gets no timestamp and is not written to the log.
			LogMainWindow("");
		}

		public static void Note(string Msg)
		{
			// Use Note for text that is introductory.
			// No icon for this one.

			DisplayMsg(Msg, MessageType.Note, null);
			// The text is shown first and then logged. The Red, Warn, Error, Debug and Unhandled
			// helpers below follow the same order.
			clsLog.LogAdd(Msg);
		}

		public static void Red(string Msg)
		{
			// Use Red for text that is important, but not really a warning.

			DisplayMsg(Msg, MessageType.Red, null);
			clsLog.LogAdd("Important: " + Msg);
		}

		public static void Warn(string Msg)
		{
			// Use Warn for text that is a warning, but not an error
			DisplayMsg(Msg, MessageType.Warn, null);
			clsLog.LogWarning(Msg);
		}

		public static void Error(string Msg)
		{
			// Use Error for text that is an error, but not an unhandled exception
			DisplayMsg(Msg, MessageType.Error, null);
			clsLog.LogError(Msg);
		}

		public static void Debug(string Msg)
		{
			// Use Debug for diagnostic text
			DisplayMsg(Msg, MessageType.Debug, null);
			clsLog.LogDebug(Msg);
		}

		/// <summary>
		/// ex supplies the text after "RUNTIME ERROR:" on screen and the full details in the log.
		/// The Msg argument names the context, such as the SQL or table involved.
		/// </summary>
		public static void Unhandled(Exception ex, string Msg)
		{
			// Unhandled error; likely some runtime error like SQL database down
			// The details are also written to the log
			DisplayMsg(Msg, MessageType.Unhandled, ex);
			clsLog.LogUnhandled(ex, Msg);
		}

		/// <summary>
		/// Only screen output happens here. For example, a Warn call with "Disk low" appends
		/// "&lt;DateTime.Now&gt; - WARNING: Disk low", with the timestamp formatted by the current
		/// culture.
		/// </summary>
		public static void DisplayMsg(string Msg, MessageType aType, Exception ex)
		{
			// Display important information to the user on the screen

			try
			{
				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				// Empty text returns here, which is why BlankLine calls LogMainWindow directly.
				if (string.IsNullOrEmpty(Msg))
					return;

				switch (aType)
				{
					case MessageType.Note:
						{
							// No flags for notes
							break;
						}
					case MessageType.Red:
						{
							Msg = "Important: " + Msg;
							break;
						}
					case MessageType.Warn:
						{
							Msg = "WARNING: " + Msg;
							break;
						}
					case MessageType.Error:
						{
							Msg = "ERROR: " + Msg;
							break;
						}
					case MessageType.Debug:
						{
							Msg = "Debug: " + Msg;
							break;
						}
					case MessageType.Unhandled:
						{
							Msg = "RUNTIME ERROR: " + ex.Message + " - " + Msg;
							break;
						}
				}

				// Timestamp each line
				Msg = DateTime.Now + " - " + Msg;

				LogMainWindow(Msg);
			}
			catch (Exception e)
			{
				// If screen formatting fails, the exception goes to the log and is not shown on
				// screen.
				clsLog.Unhandled(e);
			}
		}

		/// <summary>
		/// When the box holds more than 30000 characters, its whole text is replaced by a notice
		/// before the new line is appended. The caret is then moved to the end so the newest line
		/// stays in view.
		/// </summary>
		public static void LogMainWindow(string Msg)
		{
			// Log to text on screen

			try
			{
				if (!LogToWindow)
					return;

				if (clsObjects.MainForm == null)
					return;

				clsObjects.MainForm.Invoke((MethodInvoker)delegate ()
				{
					// Limit text to prevent runtime error
					if (clsObjects.MainForm.txtStatus.Text.Length > 30000)
					{
						clsObjects.MainForm.txtStatus.Text = "Screen log automatically cleared";
					}

					clsObjects.MainForm.txtStatus.Text += Msg + "\r\n";

					// Go to end of text
					clsObjects.MainForm.txtStatus.Select(clsObjects.MainForm.txtStatus.Text.Length, 1);
					clsObjects.MainForm.txtStatus.ScrollToCaret();
				});
				// DoEvents pumps pending messages on the calling thread, letting that thread's own
				// windows repaint during long work.
				Application.DoEvents();
			}
			catch (Exception e)
			{
				clsLog.LogUnhandled(e, "clsDisplay - " + "LogMainWindow");
			}
		}

		/// <summary>
		/// Removes the last two items of the window's system menu by position; on a standard system
		/// menu these are Close and the separator above it. The last item is removed first, so the
		/// second index, count minus 2, still refers to the original item.
		/// </summary>
		public static void DisableCloseButton(int hWnd)
		{
			// Disable the form's close button (the X in the corner)

			IntPtr hMenu = GetSystemMenu(hWnd, false);
			IntPtr menuItemCount = GetMenuItemCount(hMenu.ToInt32());
			RemoveMenu(hMenu.ToInt32(), menuItemCount.ToInt32() - 1, MF_DISABLED | MF_BYPOSITION);
			RemoveMenu(hMenu.ToInt32(), menuItemCount.ToInt32() - 2, MF_DISABLED | MF_BYPOSITION);
			// Redraws the window's menu bar after the changes.
			DrawMenuBar(hWnd);
		}
	}
}
