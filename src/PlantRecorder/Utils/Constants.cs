/*
 * Constants shared by the app's utilities: the tag under which LogFile writes to the system log.
 */
namespace PlantRecorder.Utils
{
    class Constants
    {
        public const string PlantRecorder = "PlantRecorder";
    }
}
