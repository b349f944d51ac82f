// Stand-in for the Windows Installer COM interfaces; interfaces only, since COM is Windows'. C# cannot
// declare COM's parameterized properties, so each is a property whose value has the indexer.
namespace WindowsInstaller
{
	public interface StringList
	{
		int Count { get; }
		string this[int index] { get; }
	}

	public interface RelatedProductsProperty
	{
		StringList this[string upgradeCode] { get; }
	}

	public interface ProductInfoProperty
	{
		string this[string product, string attribute] { get; }
	}

	public interface Installer
	{
		RelatedProductsProperty RelatedProducts { get; }
		ProductInfoProperty ProductInfo { get; }
	}
}
