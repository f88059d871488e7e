/*
 * Declares an internal class named Iload that has no members.
 */
namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader.ImageLoaders
{
    internal class Iload
    {
    }
}
