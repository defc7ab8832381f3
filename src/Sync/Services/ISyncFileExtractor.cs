/*
 * Declares a class holding no state, whose only member is a constructor.
 */
namespace Evtetro.WMS.Sync.Services
{
	public class ISyncFileExtractor
	{
		/// <summary>
		/// Takes no arguments and does no work.
		/// </summary>
		public ISyncFileExtractor()
		{
		}
	}
}
