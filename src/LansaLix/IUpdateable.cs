/*
 * Object ticked with both scaled and unscaled frame delta times.
 */
namespace LansaLix {
    public interface IUpdateable
    {
        void DoUpdate(float deltaTime, float unscaledDeltaTime);
    }
}
