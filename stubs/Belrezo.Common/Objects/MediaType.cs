// Stand-in for Belrezo.Common.Objects.MediaType (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    public enum MediaType
    {
        Image = 0,
        image = Image,
        Video = 1,
        video = Video,
        Audio = 2,
        youtube = 3
    }
}
