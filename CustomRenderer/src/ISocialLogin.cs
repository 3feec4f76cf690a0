/*
 * Contract with one parameterless login call.
 */
namespace CustomRenderer
{
    public interface ISocialLogin
    {
        void LineLogin();
    }
}
