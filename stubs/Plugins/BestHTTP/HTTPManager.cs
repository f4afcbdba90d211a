// Stands in for BestHTTP's HTTPManager: only the caching switch the game sets; it changes nothing.
namespace BestHTTP
{
	public static class HTTPManager
	{
		public static bool IsCachingDisabled;
	}
}
