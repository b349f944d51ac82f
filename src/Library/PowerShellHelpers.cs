/*
 * Wipes and reformats a whole disk with PowerShell storage cmdlets: it clears all data,
 * initializes the disk as MBR, creates one maximum-size partition with a drive letter, and formats
 * it exFAT with the given label.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;

namespace MainApp.Library
{
	internal static class PowerShellHelpers
	{
		public static void FormatDisk(int diskNumber, string volumeLabel)
		{
			using (PowerShell shell = PowerShell.Create())
			{
				shell
					.AddScript($"Clear-Disk -Number {diskNumber} -RemoveData -Confirm:$false")
					.AddScript($"Initialize-Disk -Number {diskNumber} -PartitionStyle MBR")
					.AddScript($"$partition = New-Partition -DiskNumber {diskNumber} -UseMaximumSize -AssignDriveLetter")
					.AddScript($"Format-Volume -DriveLetter $partition.DriveLetter -FileSystem exFAT -NewFileSystemLabel '{EscapeSingleQuoted(volumeLabel)}' -Confirm:$false");

				shell.Invoke();
				// A step that fails reports its error without stopping the session, so the first
				// such error fails the format here.
				if (shell.HadErrors)
					throw shell.Streams.Error[0].Exception;
			}
		}

		/// <summary>
		/// Doubles each single quote, straight or curly, since PowerShell ends a single-quoted
		/// string at any of them; "it's" becomes "it''s", and a null label becomes empty.
		/// </summary>
		private static string EscapeSingleQuoted(string value)
		{
			return Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0");
		}
	}
}
