/*
 * An immutable pair of a display name and its string value.
 */
namespace MainApp.ViewModels
{
	internal class NamedValue
	{
		public NamedValue(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public string Value { get; }
	}
}
