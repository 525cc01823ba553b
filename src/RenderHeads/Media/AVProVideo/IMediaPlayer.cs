/*
 * Media player hooks for enabling, updating and rendering.
 */
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaPlayer
    {
        void OnEnable();

        void Update();

        void Render();
    }
}
