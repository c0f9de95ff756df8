/*
 * Declares starting a worker, optionally as a service, and stopping it.
 */
namespace HL7MSG
{
    public interface IServiceWorker
    {
        void start(bool asService);
        void stop();
    }
}
