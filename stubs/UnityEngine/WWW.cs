// Stands in for UnityEngine.WWW: the GET request goes to the game's server stand-in (GameServer), with no sockets.
namespace UnityEngine
{
	public class WWW
	{
		private string reply;

		public WWW(string url)
		{
			reply = GameServer.Answer(url, null);
		}

		// Empty when the server does not serve the url.
		public string text
		{
			get { return reply ?? ""; }
		}
	}
}
