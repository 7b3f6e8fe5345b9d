/*
 * Input binding types: a listener that resets and listens for a binding on a device, reasons a
 * binding is rejected as a duplicate, and the kinds of binding source. It also has drag and lock
 * axes, a control source that reports a value and a pressed state for each device, input value
 * ranges, and log messages.
 */
namespace InControl
{
	public interface BindingSourceListener
	{
		void Reset();
		BindingSource Listen(BindingListenOptions listenOptions, InputDevice device);
	}

	public enum BindingSourceRejectionType
	{
		None = 0,
		DuplicateBindingOnAction = 1,
		DuplicateBindingOnActionSet = 2,
	}

	public enum BindingSourceType
	{
		None = 0,
		DeviceBindingSource = 1,
		KeyBindingSource = 2,
		MouseBindingSource = 3,
		UnknownDeviceBindingSource = 4,
	}

	public enum DragAxis
	{
		Both = 0,
		Horizontal = 1,
		Vertical = 2,
	}

	public interface InputControlSource
	{
		float GetValue(InputDevice inputDevice);
		bool GetState(InputDevice inputDevice);
	}

	public enum InputRangeType
	{
		None = 0,
		MinusOneToOne = 1,
		OneToMinusOne = 2,
		ZeroToOne = 3,
		ZeroToMinusOne = 4,
		OneToZero = 5,
		MinusOneToZero = 6,
		ZeroToNegativeInfinity = 7,
		ZeroToPositiveInfinity = 8,
		Everything = 9,
	}

	public enum LockAxis
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2,
	}

	/// <summary>
	/// Pairs the text of a message with its LogMessageType severity.
	/// </summary>
	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}

	public enum LogMessageType
	{
		Info = 0,
		Warning = 1,
		Error = 2,
	}
}
