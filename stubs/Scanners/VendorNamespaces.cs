// Stands in for scanner vendor binding namespaces that the code imports but takes nothing from (HoneywellSDK, HoneywellIntegration, AndroidBarcodeAPI_V1, BarcodeAPI_V1_1_3.BarcodeAPI, Mobility).
namespace HoneywellSDK
{
    public static class SdkInfo
    {
    }
}

namespace HoneywellIntegration
{
    public static class IntegrationInfo
    {
    }
}

namespace AndroidBarcodeAPI_V1
{
    public static class ApiInfo
    {
    }
}

namespace BarcodeAPI_V1_1_3.BarcodeAPI
{
    public static class ApiInfo
    {
    }
}

namespace Mobility
{
    public static class MobilityInfo
    {
    }
}
