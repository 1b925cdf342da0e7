/*
 * Holds two groups of string constants and no logic. The first group's names mark them as XML tags
 * and the second group's names mark them as intent keys. Each constant is only fixed text, so the
 * code that writes a value and the code that reads it back must use the same constant for the
 * strings to match.
 */
namespace PlantRecorder
{
	class Const_XMLTags
	{
		public const string XMLGenusTag    = "Genus";
		public const string XMLSpeciesTag  = "Species";
		public const string XMLVarietyTag  = "Variety";
		public const string XMLNameTag    = "Name";
		public const string XMLAwardsTag  = "Awards";

		public const string XMLTypeTag      = "Type";
		public const string XMLHeightTag    = "Height";
		public const string XMLSpreadTag    = "Spread";
		public const string XMLEvergreenTag = "Evergreen";
		public const string XMLShadeTag     = "Shade";
		public const string XMLWaterTag     = "Water";
		public const string XMLCountryTag   = "Country";
		public const string XMLRegionTag    = "Region";
		public const string XMLHabitatTag   = "Habitat";
		public const string XMLCommentTag   = "Comment";

		/// <summary>
		/// The name and the text differ here: the stored text is "No", not "Number".
		/// </summary>
		public const string XMLNumberTag       = "No";
		public const string XMLSupplierTag     = "Supplier";
		public const string XMLPriceTag        = "Price";
		public const string XMLPurchaseDateTag = "PurchaseDate";

		public const string XMLBedTag       = "Bed";
		public const string XMLLocationXTag = "LocX";
		public const string XMLLocationYTag = "LocY";

		/// <summary>
		/// The name says action, but the text used is just "Tag".
		/// </summary>
		public const string XMLActionTag    = "Tag";
		public const string XMLNoteTag      = "Note";
	}

	class Const_ID_IntentTags
	{
		/// <summary>
		/// These are the plain keys for the spread values. The same constant has to be used on the
		/// sending and receiving side, or a lookup finds nothing.
		/// </summary>
		public const string IntentTag_maxSpread     = "MaxSpread";
		public const string IntentTag_defaultSpread = "DefaultSpread";
	}
}
