namespace PlantRecorder
{
    class AppIntroStrings
    { // Constant for checking EULA status
        public const string EULA_ACCEPTED_KEY = "licenceAccepted";
    }
}
