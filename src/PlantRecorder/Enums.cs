/*
 * Defines the app's categories for plant actions, plan file formats, action tags and plant types.
 * Each member has an explicit number, and the member at zero is the default value of its enum.
 * plantFunctionCodes, last, holds the Tag a pasted plant is re-created with.
 */
namespace PlantRecorder
{
    public enum actionIndex
    {
        ACTION_NONE = 0,
        ACTION_MOVE = 1,
        ACTION_ADD = 2,
        ACTION_REMOVE = 3,
        MOVED = 4,
        ADDED = 5,
        REMOVED = 6
    }

    public enum planFileType
    {
        PLAN_FILE_TYPE_INVALID = 0,
        PLAN_FILE_TYPE_SVG = 1,
        PLAN_FILE_TYPE_SVG_SAMPLE = 2,
        PLAN_FILE_TYPE_JPEG = 3
    }

    public enum typeActionTag
    {
        ACTION_TAG_NONE = 0,
        ACTION_TAG_TO_BE_MOVED = 1,
        ACTION_TAG_TO_BE_PLANTED = 2,
        /// <summary>
        /// Each completed tag is its pending tag plus 16, so 1, 2 and 4 become 17, 18 and 20.
        /// </summary>
        ACTION_TAG_TO_BE_REMOVED = 4,
        ACTION_TAG_MOVED = 17,
        ACTION_TAG_NEW = 18,
        ACTION_TAG_REMOVED = 20
    }

    public enum typeOfPlant
    {
        PLANT_TYPE_ANNUAL = 0,
        PLANT_TYPE_BIENNIAL = 1,
        PLANT_TYPE_BULB = 2,
        PLANT_TYPE_CLIMBER = 3,
        PLANT_TYPE_FERN = 4,
        PLANT_TYPE_GRASS = 5,
        PLANT_TYPE_PERENNIAL = 6,
        PLANT_TYPE_SHRUB = 7,
        PLANT_TYPE_TREE = 8,
        PLANT_TYPE_UNDEFINED = 9
    }

    /// <summary>
    /// Put under the "Tag" extra of a plant's Intent, which is read back as a typeActionTag:
    /// 18 is ACTION_TAG_NEW, so a re-created (pasted) plant is a new one.
    /// </summary>
    public enum plantFunctionCodes
    {
        PLANT_FUNC_RECREATE = 18
    }
}
