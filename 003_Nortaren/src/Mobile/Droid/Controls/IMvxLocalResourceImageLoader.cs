/*
 * Loads a resource of type TR from a local path; ImageState lists the image display states.
 */
namespace Nortaren.Mobile.Droid.Controls
{
    public interface IMvxLocalResourceImageLoader<TR>
    {
        TR Load(string localPath);
    }

    public enum ImageState
    {
        DefaultShown,
        ErrorShown,
        HttpImageShown,
        Loading
    }
}
