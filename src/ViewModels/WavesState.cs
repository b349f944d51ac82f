namespace MainApp.ViewModels
{
	/// <summary>
	/// Each member names a VisualState of WavesView; Loading comes first, so it is the default.
	/// </summary>
	internal enum WavesState
	{
		Loading,
		NoDevices,
		Devices,
		DeviceSelected
	}
}
