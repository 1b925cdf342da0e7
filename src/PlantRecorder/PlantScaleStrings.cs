using System;

namespace PlantRecorder
{
    class PlantScaleStrings
    {
        // keys of the Intent extras that MainActivity hands to PlantScaleActivity
        public const String PLAN_FILE_NAME = "PlanPathAndFileName";
        public const String MAPPING_FILE_NAME = "MappingPathAndFileName";
        public const String PLAN_FILE_TYPE_IS_SVG = "PlanFileTypeIsSVG";
        public const String PR_DIRECTORY_URI = "PRDirectoryUri";     // newer Uri version
    }
}
