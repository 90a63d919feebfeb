// Stand-in for the com.zalravex.valrilin.web namespace, which src/ imports but never uses.
namespace com.zalravex.valrilin.web
{
	public static class Placeholder { }
}
