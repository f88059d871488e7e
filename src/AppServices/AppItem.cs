namespace Belrezo.AvenueClient.AppServices
{
}
