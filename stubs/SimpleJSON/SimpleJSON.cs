// Stand-in for SimpleJSON, which cannot run here: the namespace only, as EndingLevel imports it and uses nothing from it.
namespace SimpleJSON
{
	// 型のない名前空間は他のアセンブリから見えないので、空の内部クラスを一つ置く
	internal static class NamespaceHolder
	{
	}
}
