namespace MainApp.Library
{
	/// <summary>
	/// The exit codes of the device tool.
	/// </summary>
	public enum ToolExitCode
	{
		Success = 0,
		Failure = 1,
		UnrecognizedDevice = 2,
		UnrecognizedDeviceReader = 3,
		ReaderWriteProtect = 4,
		DeviceWriteProtect = 5,
		DeviceInUse = 6
	}
}
