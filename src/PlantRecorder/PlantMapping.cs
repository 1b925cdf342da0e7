using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Android.Graphics;
using Android.Net;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DocumentFile.Provider;
using PlantRecorder.Utils;

namespace PlantRecorder
{
	class PlantMapping
	{
		/// <summary>
		/// An object of type PlantMapping is used to transform between plant coordinates and plan coordinates
		/// assuming translation and scaling only (no flipping or other non-linear transformation)
		/// </summary>

		// reference points for co-ordinate mappngs
		private const float translationDefault = 0;
		private const bool flippedDefault = false;
		private const float scaleFactorDefault = 1;
		public const float planScalePointsTo1mDefault = 20;  // number of pixels in plan corresponding to 1 metre
		public static float translationX = translationDefault;
		public static float translationY = translationDefault;
		public static bool plantCoordsFlipped = flippedDefault;
		public static float scaleFactor = scaleFactorDefault; // points on screen per PlantLocation.scale unit
		public static float planScalePointsTo1m = planScalePointsTo1mDefault;  // number of pixels (points) in plan corresponding to 1 metre; 
																										 // needed to scale size of plant marker on screen
		private static float planDefaultScale = scaleFactorDefault;

		internal PlantMapping(AppCompatActivity activity, Android.Net.Uri mappingDirUri, string fileName)
		{
			// start from the defaults: the values are static and may still hold an earlier mapping
			translationX = translationY = translationDefault;
			scaleFactor = scaleFactorDefault;
			plantCoordsFlipped = flippedDefault;
			planScalePointsTo1m = planScalePointsTo1mDefault;
			// read file - if it doesn't exist write the file
			if (!readMappingFile(activity, mappingDirUri, fileName))
			{
				writeMappingFile(activity, mappingDirUri, fileName);
			}
		}

		private bool readMappingFile(AppCompatActivity activity, Android.Net.Uri dirUri, string mappingFileName)
		{
			//	Get directory, check if it can be read,
			//	and if so find file and read values into mapping variables
			DocumentFile dir = DocumentFile.FromTreeUri(activity.ApplicationContext, dirUri);
			IEnumerable<XElement> mappingElements;
			try
			{
				DocumentFile file = dir.FindFile(mappingFileName);
				if (file != null)
				{
					using Stream s = activity.ContentResolver.OpenInputStream(file.Uri);
					XElement fileData = XElement.Load(s);
					mappingElements = fileData.Elements();
				}
				else
					return false; // file doesn't exist and dir can be accessed
			}
			catch (Exception e)
			{
				string errmes = string.Format("Unable to open mapping file, {0}. ", mappingFileName);
				LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}

			//	Process the file entries in variables
			foreach (XElement element in mappingElements)
			{
				if (element.Name == "Scale")
				{
					scaleFactor = parseXmlFloat(element.Value, scaleFactorDefault);
				}
				else if (element.Name == "ShiftX")
				{
					translationX = parseXmlFloat(element.Value, translationDefault);
				}
				else if (element.Name == "ShiftY")
				{
					translationY = parseXmlFloat(element.Value, translationDefault);
				}
				else if (element.Name == "PointsTo1m")
				{
					planScalePointsTo1m = parseXmlFloat(element.Value, planScalePointsTo1mDefault);
				}
				else if (element.Name == "Flipped")
				{
					if (element.Value != null)
					{
						if (element.Value == "yes")
							plantCoordsFlipped = true;
						else
							plantCoordsFlipped = false;
					}
					else
					{
						LogFile.WriteError("Flipped does not exist in file " + mappingFileName + "; using default");
					}
				}
				else
				{
					LogFile.WriteWarning("Unexpected entry in file " + mappingFileName);
				}
			}
			return true;
		}

		private float parseXmlFloat(string xmlElement, float defaultVal)
		{
			//	Parse XML element to a float
			//	If entry doesn't exist (null), or cannot be parsed, then use default value
			float retVal;
			if (xmlElement != null)
			{
				try
				{
					retVal = float.Parse(xmlElement, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					LogFile.WriteError($"Invalid value in mapping file; using default: {defaultVal}" + e.Message);
					retVal = defaultVal;
				}
			}
			else
			{
				retVal = defaultVal;
				LogFile.WriteError("Element does not exist in mapping file; using default value.");
			}
			return retVal;
		}

		public void writeMappingFile(AppCompatActivity activity, Android.Net.Uri  mappingDirUri, string mappingFileName)
		{
			// Write new mapping file. If file already exists, back it up and then delete it, only if backup was successful.
			DocumentFile dir = DocumentFile.FromTreeUri(activity.ApplicationContext, mappingDirUri);
			bool fileBackedUp = PRFileUtils.backupExisting(dir, mappingFileName);
			try
			{
				var newFile = dir.CreateFile("text/xml", mappingFileName);

				using (Stream s = activity.ContentResolver.OpenOutputStream(newFile.Uri, "w"))
				using (XmlWriter writer =  PRFileUtils.OpenXMLFile(s))
				{
					if (null != writer)
					{
						PRFileUtils.WriteXMLHeader(writer);
						WriteScaleAndTranslation(writer);
						WriteFlipped(writer);
						WritePointsTo1m(writer);
						writer.WriteEndElement();
					}
				}
				if (fileBackedUp)
					PRFileUtils.deleteExisting(dir, mappingFileName, true);
			}
			catch (Exception e)
			{
				string errmes = "Unable to open mapping file " + mappingFileName + ". ";
				LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}
		}

		private void WriteScaleAndTranslation(XmlWriter writer)
		{
			try
			{
				writer.WriteComment("Plant-to-plan scale and translation factors.");
				writer.WriteElementString("Scale", scaleFactor.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteElementString("ShiftX", translationX.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteElementString("ShiftY", translationY.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				string errmes = "Error writing scale and translation factors to file. ";
				LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}
		}

		private void WriteFlipped(XmlWriter writer)
		{
			try
			{
				writer.WriteComment("Whether plant co-ordinate system is flipped relative to plan co-ordinate system.");
				writer.WriteComment("Should be \"no\" in most cases, except for example if plant locations ");
				writer.WriteComment("are taken from CAD drawing.");
				string flippedString = "";
				if (plantCoordsFlipped)
					flippedString = "yes";
				else
					flippedString = "no";
				writer.WriteElementString("Flipped", flippedString);
			}
			catch (Exception e)
			{
				string errmes = "Error writing orientation of plant co-ordinate system. ";
				LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}
		}

		private void WritePointsTo1m(XmlWriter writer)
		{
			try
			{
				writer.WriteComment("Points (pixels) in plan corresponding to 1 metre.");
				writer.WriteComment("Needed to get size of plants right relative to plan.");
				writer.WriteComment("For example, if garden is 30m long and plan shows this as 600 pixels,");
				writer.WriteComment("then PointsTo1m=600/30=20.");
				string pointsTo1mString = planScalePointsTo1m.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
				writer.WriteElementString("PointsTo1m", pointsTo1mString);
			}
			catch (Exception e)
			{
				string errmes = "Error writing PointsTo1m to file. ";
				LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}
		}

		public static void setPlanDefaultScale(float scale)
		{
			planDefaultScale = scale;
		}

		public static float getPlanDefaultScale()
		{
			return planDefaultScale;
		}
	}
}
