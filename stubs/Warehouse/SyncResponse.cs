// Stands in for the warehouse application's sync response (the result of AddItemPick).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class SyncResponse
    {
        public SyncResponseType Type { get; set; }
        public SyncIntro Intro { get; set; }
    }

    public class SyncIntro
    {
        public string Prompt { get; set; }
        public int ProgramCode { get; set; }
        public PitypeCode PiTypeCode { get; set; }
    }
}
