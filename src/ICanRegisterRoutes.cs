/*
 * Contract with one parameterless Register method that implementing types provide.
 */
namespace Mosaik
{
    public interface ICanRegisterRoutes
    {
        void Register();
    }
}
