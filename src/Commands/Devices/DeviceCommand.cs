using Actions;
using Caliburn.Micro;
using MainApp.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MainApp.Commands.Devices
{
	/// <summary>
	/// A command whose parameter is the selected drives. It can run on one drive or more while none
	/// of them is the target of a running action; WPF asks again when ActionsService requeries.
	/// </summary>
	internal abstract class DeviceCommand : ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => CanExecute((parameter as IEnumerable)?.Cast<DeviceModel>() ?? new DeviceModel[0]);

		public void Execute(object parameter) => Execute(((IEnumerable)parameter).Cast<DeviceModel>().ToArray());

		public virtual bool CanExecute(IEnumerable<DeviceModel> devices)
		{
			var targets = IoC.Get<IActionsQueue>().RunningActions.SelectMany(action => action.Targets);
			return devices.Any() && !devices.Intersect(targets.OfType<DeviceModel>()).Any();
		}

		public abstract void Execute(IEnumerable<DeviceModel> devices);

		/// <summary>
		/// Sends the telemetry event for each drive and queues one action per drive, the drive its
		/// target, titled with its display name in the error title.
		/// </summary>
		protected static void QueueForEach(IEnumerable<DeviceModel> devices, ITelemetryTransmitter telemetry, IActionsQueue actionsQueue,
			string eventName, string title, string errorTitleFormat, Action<DeviceModel> work)
		{
			foreach (var device in devices)
			{
				telemetry.SendEventAsync(eventName, props =>
				{
					props.Add("Device type", device.Profile.IDWithoutCapacity);
					props.Add("Device type with capacity", device.Profile.ID);
				});

				actionsQueue.Enqueue(title, string.Format(errorTitleFormat, device.DisplayName), new[] { device }, () => work(device));
			}
		}
	}
}
