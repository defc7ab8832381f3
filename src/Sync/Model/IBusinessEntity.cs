/*
 * Sync-side entity contracts. Unlike the Desktop interfaces of the same names, the entity keyed by
 * number carries CompanyCode here and the one keyed by string does not; ISyncEntity adds it back,
 * along with a row id and a delete flag.
 */
namespace Evtetro.WMS.Sync.Model
{
    public interface IBusinessEntity
    {
        int ID { get; set; }

        string CompanyCode { get; set; }
    }

    public interface IBusinessStringEntity
    {
        string ID { get; set; }
    }

    public interface IChatEntity
    {
        string ID { get; set; }
    }

    public enum Priority
    {
        Normal,
        High
    }


    public interface ISyncEntity : IBusinessStringEntity
    {
        string CompanyCode { get; set; }
        long RowID { get; set; }
        bool IsDeleteRow { get; set; }
    }
}
