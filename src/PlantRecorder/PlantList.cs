/*
 * Loads a plant list from an XML file in a storage-access-framework directory, turns its entries
 * into Plant objects with on-screen buttons, and writes the list back, keeping a dated copy of the
 * previous file. The constructor reads the file and creates views. WriteXMLFile later saves
 * through writeXMLPlantList and the element writers. plantList and plantDataDate are shared by
 * reading, writing and view creation. The static showAllPlants flag, switched by the activity's
 * AllPlantsEnabledEvent, decides whether the 30-plant limit applies both to buttons and to adding
 * new plants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.DocumentFile.Provider;
using AndroidX.Preference;
using SkiaSharp.Extended.Svg;

namespace PlantRecorder
{
	class PlantList
	{
		/// <summary>
		/// Holds every plant read from the file or added later, in file order followed by
		/// additions, including plants that have no view because of the display limit.
		/// </summary>
		private List<Plant> plantList = new();
		/// <summary>
		/// Static, so every PlantList instance shares it. Only OnAllPlantsEnabledEvent changes it.
		/// </summary>
		private static bool showAllPlants;

		/// <summary>
		/// Caps both the plants given buttons and the plants that can be added while showAllPlants
		/// is false.
		/// </summary>
		private const int maxPlantsAllowed = 30;
		/// <summary>
		/// The yyyy-MMM-dd date of the data last read or written. WriteXMLFile compares it with
		/// today to decide whether to make a dated backup.
		/// </summary>
		internal string plantDataDate = "";
		internal bool backupPlantData = true;

		internal PlantList(MainActivity activity, Android.Net.Uri dirUri, string plantListFileName, bool listExists)
		{
			// Today is the default when there is no file or the file has no Date element. In that
			// case a save later the same day makes no dated backup.
			plantDataDate = DateTime.Now.ToString("yyyy-MMM-dd");
			if (listExists)
			{
				// Exceptions from ReadXMLfile are not caught here, so a missing or unreadable file
				// escapes the constructor. Only view-creation errors are logged and swallowed.
				ReadXMLfile(activity, dirUri, plantListFileName);
				try
				{
					// Only valid plants get buttons, and only the first 30 in list order. For
					// example, with 40 valid plants the last 10 stay in plantList without views
					// but are still saved.
					List<Plant> plantsToUse = (plantList.FindAll((p) => { return p.isValid; })).Take(maxPlantsAllowed).ToList();
					createPlantViews(plantsToUse);
				}
				catch (Exception e)
				{
					Utils.LogFile.WriteError("ReadXMLfile, plantsToUse: " + e.Message);
				}
			}

			// add event handler for AllPlantsEnabled event
			activity.AllPlantsEnabledEvent += OnAllPlantsEnabledEvent;
		}

		public void ReadXMLfile(MainActivity activity, Android.Net.Uri dirUri, string fileName)
		{
			DocumentFile dir = DocumentFile.FromTreeUri(activity.ApplicationContext, dirUri);

			//	Get files and sub-directories within directory
			DocumentFile file = null;
			// Both checks below throw inside this try, so the catch logs them again and rewraps
			// them with an "Unable to open" message that names the file.
			try
			{
				file = dir.FindFile(fileName);
				if (file == null)
				{
					string ermes = "File not found.";
					Utils.LogFile.WriteError(ermes);
					throw new FileNotFoundException(ermes);
				}
				if (!dir.CanRead())
				{
					string ermes = "Directory cannot be read";
					Utils.LogFile.WriteError(ermes);
					throw new Exception(ermes);
				}
			}
			catch (Exception e)
			{
				string errmes = string.Format("Unable to open {0}. ", fileName);
				Utils.LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}

			IEnumerable<XElement> plantElements;
			// XElement.Load reads the whole document into memory, so the stream can be disposed at
			// the end of the try before the elements are enumerated.
			try
			{
				using Stream s = activity.ContentResolver.OpenInputStream(file.Uri);
				XElement data = XElement.Load(s);
				plantElements = data.Elements();
			}
			catch (Exception e)
			{
				string errmes = string.Format("Unable to read plant data from {0}. ", fileName);
				Utils.LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}

			RelativeLayout plantLayout = activity.FindViewById<RelativeLayout>(Resource.Id.plantContainerLayout);

			foreach (XElement element in plantElements)
			{
				// Element names are compared as XNames built from plain strings, so only names
				// with no namespace match.
				if (element.Name == "Plant")
				{
					// A plant is created and kept even when it is invalid. Callers filter later
					// through isValid.
					Plant plant = new(element, activity, plantLayout);
					try
					{
						plantList.Add(plant);
					}
					catch (Exception e)
					{
						string emes = "Unable to add plant to plant list. ";
						Utils.LogFile.WriteError(emes + e.Message);
						throw new Exception(emes, e);
					}
				}
				else if (element.Name == "Date")
				{
					// If several Date elements appear, the last one read wins.
					if (element.Value != null)
						plantDataDate = element.Value;
					else
					{
						Utils.LogFile.WriteError("Invalid <Date> entry found; using current date");
						plantDataDate = DateTime.Now.ToString("yyyy-MMM-dd");
					}
				}
				else if (element.Name != "Copyright")
					Utils.LogFile.WriteError("XML entry is neither plant nor date");
			}
		}

		public void WriteXMLFile(MainActivity activity, Android.Net.Uri dirUri, string fileName)
		{
			//	Write new plant list. Back up the old list, if it exists, with new name.
			//	First, check if new date string - then also write backup with old date string
			DateTime dateNow = DateTime.Now;
			string dateString;
			try
			{
				dateString = dateNow.ToString("yyyy-MMM-dd");
			}
			catch (Exception e)
			{
				string emes = "Unable to format date to yyyy-MMM-dd. ";
				Utils.LogFile.WriteError(emes + e.Message);
				throw new Exception(emes, e);
			}
			// The old file is copied only when today's date differs from plantDataDate. For
			// example, plants.xml with an old date D is copied to plants-D.xml. Later saves on the
			// same day skip this copy.
			if (dateString != plantDataDate && backupPlantData)
			{// backup with old date if doesn't already exist, if backups allowed
				string dataBackupFileString = Path.GetFileNameWithoutExtension(fileName) + "-" + plantDataDate + Path.GetExtension(fileName);
				Utils.PRFileUtils.copyFile(activity, dirUri, fileName, dataBackupFileString, "text/xml", false);
			}
			// write xml
			writeXMLPlantList(activity, dirUri, fileName, "text/xml", dateString);
			// This is reached only if writing did not throw, so a failed save leaves the old date
			// in place and the next save tries the backup again.
			plantDataDate = dateString;
		}

		private void writeXMLPlantList(MainActivity activity, Android.Net.Uri dirUri, string outFileName, string mimeType, string dateString)
		{

			try
			{
				DocumentFile dir = DocumentFile.FromTreeUri(activity.ApplicationContext, dirUri);
				if (!dir.CanWrite())
				{
					Utils.LogFile.WriteError("Unable to write plant list to file " + outFileName + ".");
					throw new Exception("The folder cannot be written.");
				}
				// deleteExisting runs only after the new file is written and its streams are
				// closed, and only when backupExisting reported success.
				bool fileBackedUp = Utils.PRFileUtils.backupExisting(dir, outFileName);

				var newFile = dir.CreateFile(mimeType, outFileName);

				using (Stream s = activity.ContentResolver.OpenOutputStream(newFile.Uri, "w"))
				using (XmlWriter writer = Utils.PRFileUtils.OpenXMLFile(s))
				{
					if (null != writer)
					{
						Utils.PRFileUtils.WriteXMLHeader(writer);
						WriteXMLCopyright(writer);
						WriteXMLDate(writer, dateString);
						WriteXMLPlantData(writer);
						writer.WriteEndElement();
					}
				}
				if (fileBackedUp)
					Utils.PRFileUtils.deleteExisting(dir, outFileName, true);
			}
			catch (Exception e)
			{
				string errmes = "Unable to open plant list file " + outFileName + ". ";
				Utils.LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}
		}

		private void WriteXMLCopyright(XmlWriter writer)
		{
			// Failures here are only logged, unlike failures in the plant data, which abort the
			// save.
			try
			{
				writer.WriteElementString("Copyright", "This data design and schema is copyright © Elrerel Ltd.");
			}
			catch (Exception e)
			{
				Utils.LogFile.WriteError("Unable to write copyright notice to XML file. " + e.Message);
			}
		}

		private void WriteXMLDate(XmlWriter writer, string currentDate)
		{
			try
			{
				writer.WriteElementString("Date", currentDate);
			}
			catch (Exception e)
			{
				Utils.LogFile.WriteError("Unable to write current date to XML file. " + e.Message);
			}
		}

		private void WriteXMLPlantData(XmlWriter writer)
		{
			try
			{
				writer.WriteComment("Plant data");
			}
			catch (Exception e)
			{
				string errmes = "Error writing plant data to file. ";
				Utils.LogFile.WriteError(errmes + e.Message);
				throw new Exception(errmes, e);
			}

			// Every plant in plantList is written, whether or not it has a view or is valid.
			foreach (Plant plant in plantList)
			{
				try
				{
					writer.WriteStartElement("Plant");

					string plantAttribute;
					plantAttribute = plant.getXMLName();
					// An empty value leaves out that child element completely, so the reader must
					// accept plants with missing fields.
					if (plantAttribute != "")
						writer.WriteElementString("Name", plantAttribute);

					plantAttribute = plant.getXMLGenus();
					if (plantAttribute != "")
						writer.WriteElementString("Genus", plantAttribute);

					plantAttribute = plant.getXMLSpecies();
					if (plantAttribute != "")
						writer.WriteElementString("Species", plantAttribute);

					plantAttribute = plant.getXMLVariety();
					if (plantAttribute != "")
						writer.WriteElementString("Variety", plantAttribute);

					plantAttribute = plant.getXMLAwards();
					if (plantAttribute != "")
						writer.WriteElementString("Awards", plantAttribute);

					plantAttribute = plant.getXMLType();
					if (plantAttribute != "")
						writer.WriteElementString("Type", plantAttribute);


					plantAttribute = plant.getXMLHeight();
					if (plantAttribute != "")
						writer.WriteElementString("Height", plantAttribute);

					plantAttribute = plant.getXMLSpread();
					if (plantAttribute != "")
						writer.WriteElementString("Spread", plantAttribute);

					plantAttribute = plant.getXMLEvergreen();
					if (plantAttribute != "")
						writer.WriteElementString("Evergreen", plantAttribute);

					plantAttribute = plant.getXMLShade();
					if (plantAttribute != "")
						writer.WriteElementString("Shade", plantAttribute);

					plantAttribute = plant.getXMLWater();
					if (plantAttribute != "")
						writer.WriteElementString("Water", plantAttribute);

					plantAttribute = plant.getXMLCountry();
					if (plantAttribute != "")
						writer.WriteElementString("Country", plantAttribute);

					plantAttribute = plant.getXMLRegion();
					if (plantAttribute != "")
						writer.WriteElementString("Region", plantAttribute);

					plantAttribute = plant.getXMLHabitat();
					if (plantAttribute != "")
						writer.WriteElementString("Habitat", plantAttribute);

					plantAttribute = plant.getXMLComment();
					if (plantAttribute != "")
						writer.WriteElementString("Comment", plantAttribute);

					plantAttribute = plant.getXMLNumber();
					// The number is stored under the element name No.
					if (plantAttribute != "")
						writer.WriteElementString("No", plantAttribute);

					plantAttribute = plant.getXMLSupplier();
					if (plantAttribute != "")
						writer.WriteElementString("Supplier", plantAttribute);

					plantAttribute = plant.getXMLPurchasePrice();
					if (plantAttribute != "")
						writer.WriteElementString("Price", plantAttribute);

					plantAttribute = plant.getXMLPurchaseDate();
					if (plantAttribute != "")
						writer.WriteElementString("PurchaseDate", plantAttribute);

					plantAttribute = plant.getXMLBedName();
					if (plantAttribute != "")
						writer.WriteElementString("Bed", plantAttribute);

					plantAttribute = plant.getXMLLocationX();
					if (plantAttribute != "")
						writer.WriteElementString("LocX", plantAttribute);

					plantAttribute = plant.getXMLLocationY();
					if (plantAttribute != "")
						writer.WriteElementString("LocY", plantAttribute);

					plantAttribute = plant.getXMLTag();
					if (plantAttribute != "")
						writer.WriteElementString("Tag", plantAttribute);

					plantAttribute = plant.getXMLPlantNote();
					if (plantAttribute != "")
						writer.WriteElementString("Note", plantAttribute);

					writer.WriteEndElement();
				}
				catch (Exception e)
				{
					string errmes = "Error writing plant data to file. ";
					Utils.LogFile.WriteError(errmes + e.Message);
					throw new Exception(errmes, e);
				}
			}
		}

		public void showPlantsOfType(typeOfPlant plantType, bool isShown)
		{
			List<Plant> plantsToUpdate;
			// With showAllPlants set, every plant of the type is affected. Otherwise only the same
			// first 30 valid plants that received buttons are affected.
			if (showAllPlants)
				plantsToUpdate = plantList.Where(p => p.isOfType(plantType)).ToList();
			else
				plantsToUpdate = plantList.FindAll(p => p.isValid).Take(maxPlantsAllowed).Where(p => p.isOfType(plantType)).ToList();
			if (null != plantsToUpdate)
			{
				foreach (Plant plant in plantsToUpdate)
					plant.show(isShown, null);
			}
		}

		public bool newPlant(float posX, float posY, MainActivity mainActivity, RelativeLayout layout)
		{
			// Returns false, and adds nothing, when the limit in morePlantsAllowed has been
			// reached.
			if (morePlantsAllowed())
			{
				//	Create new object of type Plant and add to plant list
				Plant newPlant = new(posX, posY, mainActivity, layout);
				plantList.Add(newPlant);
				return true;
			}
			else
				return false;
		}

		public bool newPlant(Intent plantIntent, MainActivity mainActivity, RelativeLayout layout)
		{
			if (morePlantsAllowed())
			{
				//	Create new object of type Plant and add to plant list
				Plant newPlant = new(plantIntent, mainActivity, layout);
				plantList.Add(newPlant);
				return true;
			}
			else
				return false;
		}

		private bool morePlantsAllowed()
		{
			// limit to number of plants that can be in list
			// if showing all, then allow; if not already showing all, then show number allowed
			if (showAllPlants)
				return true;

			// Plants whose tag is "X" are not counted. For example, 30 other plants plus 5 "X"
			// plants give a count of 30, so adding is refused.
			int NnormalPlants = plantList.FindAll((p) => { return p.getXMLTag() != "X"; }).Count();
			if (NnormalPlants >= maxPlantsAllowed)
				return false;

			return true;
		}

		private void OnAllPlantsEnabledEvent(object sender, AllPlantsEnabledEventArgs e)
		{
			// Enabling creates views for all plants. Disabling only makes sure the first 30 valid
			// plants have views; views already created for other plants are not removed here.
			if (e.Enabled)
			{
				showAllPlants = true;
				createPlantViews(plantList);
			}
			else
			{
				showAllPlants = false;
				try
				{
					List<Plant> plantsToUse = (plantList.FindAll((p) => { return p.isValid; })).ToList().Take(maxPlantsAllowed).ToList();
					createPlantViews(plantsToUse);
				}
				catch (Exception ex)
				{
					Utils.LogFile.WriteError("OnAllPlantsEnabledEvent, plantsToUse: " + ex.Message);
				}
			}
		}

		private void createPlantViews(List<Plant> plants)
		{
			if (null != plants)
			{
				foreach (Plant plant in plants)
				{
					// The buttonExists check keeps repeated calls from creating a second button
					// for the same plant.
					if (!plant.buttonExists)
					{
						plant.createButton();
					}
				}
			}
		}
	}
}
