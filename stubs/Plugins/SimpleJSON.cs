// Stand-in for the SimpleJSON namespace, which src/ imports but never uses.
namespace SimpleJSON
{
	public static class Placeholder { }
}
