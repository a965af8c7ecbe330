/*
 * Media kinds: image, video, document or web link, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum MediaType
    {
        Image,
        Video,
        Document,
        WebLink
    }
}
