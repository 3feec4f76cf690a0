/*
 * Contract with one parameterless call that ends the application.
 */
namespace CustomRenderer
{
    public interface ICloseApplication
    {
        void ExitApp();
    }
}
