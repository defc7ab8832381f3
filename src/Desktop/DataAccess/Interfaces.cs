/*
 * Desktop data-access contracts: an entity keyed by number, an entity keyed by string that also
 * carries a company code, a holder for error text, and enums for item valuation and app module.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public enum ValuationType
    {
        None,
        Standard,
        Average,
        Fifo,
        Lifo,
        Lot,
        Serial
    }

    public interface IBusinessEntity
    {
        int ID { get; set; }
    }

    public interface IBusinessStringEntity
    {
        string ID { get; set; }

        string CompanyCode { get; set; }
    }

    public interface IErrorDescription
    {
        string ErrorDescription { get; set; }
    }

    public enum AppModule
    {
        None,
        JobOps,
        ProductionManagement
    }
}
