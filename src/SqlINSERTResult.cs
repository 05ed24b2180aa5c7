using System.Runtime.InteropServices;

namespace Garlavel
{
	/// <summary>
	/// Result type for inserts that adds nothing to InfoResult beyond being a separate type.
	/// </summary>
	[ComVisible(false)]
	public class SqlINSERTResult : InfoResult
	{
	}
}
