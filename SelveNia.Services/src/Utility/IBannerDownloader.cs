/*
 * Supplies a banner's image and link, each as a string.
 */
namespace SelveNia.Services.Utility
{
    public interface IBannerDownloader
    {
        string GetImage();
        string GetLink();
    }
}
