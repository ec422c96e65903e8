/*
 * Holds one private message field and has no public members.
 */
namespace Zalraria.Services
{
	public class PromocodeResponse
	{
		private string msg;
	}
}
