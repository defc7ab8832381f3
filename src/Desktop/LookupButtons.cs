/*
 * Maps a chosen button layout to the captions of a two-button lookup dialog; the constructor
 * stores the layout, and each caption getter works out its text from it on every read.
 */
using System.Dynamic;

namespace Evtetro.WMS.Desktop
{
    public class LookupButtons
    {
		/// <summary>
		/// Public and changeable after construction, so new captions appear on the next read.
		/// </summary>
		public Config Configuration;
		public enum Config
		{
			OKCancel,
			DelCancel,
			YesNo,
			OKFinish,
			SendCancel,
			ReStageAllCancel,
			OKOnly
		}

		string p_LeftButtonText;
		public string LeftButtonText
		{
			get
			{
				// Layouts not listed here, such as YesNo or SendCancel, fall to default and show
				// Yes.
				switch (Configuration)
				{
					case Config.OKCancel:
						p_LeftButtonText = "OK";
						break;
					case Config.DelCancel:
						p_LeftButtonText = "Delete";
						break;
					case Config.OKOnly:
						p_LeftButtonText = "OK";
						break;
					default:
						p_LeftButtonText = "Yes";
						break;
				}
				return p_LeftButtonText;
			}
			set { p_LeftButtonText = value; }
		}

		string p_RightButtonText;
		public string RightButtonText
		{
			get
			{
				// Unlisted layouts such as OKFinish show No, pairing with the Yes default on the
				// left.
				switch (Configuration)
				{
					case Config.OKCancel:
						p_RightButtonText = "Cancel";
						break;
					case Config.DelCancel:
						p_RightButtonText = "Cancel";
						break;
					case Config.OKOnly:
						p_RightButtonText = "";
						break;
					default:
						p_RightButtonText = "No";
						break;
				}
				return p_RightButtonText;
			}
		}

		public LookupButtons(Config btnConfig)
		{
			this.Configuration = btnConfig;
		}
    }
}
