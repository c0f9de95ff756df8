/*
 * Declares lifecycle control for a thread: start, stop, pause and resume.
 */
namespace HL7MSG
{
    interface IThreadInterface
    {
        void Start();
        void Stop();
        void Pause();
        void Resume();
    }
}
