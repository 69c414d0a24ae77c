/*
 * Keeps intensity compensation arrays grouped by spectrometer serial number and loads or saves the
 * whole collection as one XML file. Get finds the set for a serial number first and then the array
 * for a UPID within that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.Calibration
{
	[XmlRoot("IntensityCompensationData")]
	public class IntensityCompensationData : List<SpectrometerIntensityReferenceSet>
	{
		#region Methods

		public const String Filename = "compensation.xml";

		public static IntensityCompensationData Load(String path)
		{
			// A null or empty path gives null, but any read or parse failure gives an empty
			// collection, so callers must handle both results.
			if(String.IsNullOrEmpty(path))
			{
				return null;
			}
			IntensityCompensationData instance = null;
			TextReader reader = null;
			try
			{
				XmlSerializer parser = new XmlSerializer(typeof(IntensityCompensationData));
				reader = new StreamReader(path);
				instance = (IntensityCompensationData)parser.Deserialize(reader);
			}
			catch (Exception) // if we run into any problems, just return a new empty instance
			{
				instance = new IntensityCompensationData();
			}
			finally
			{
				if (reader != null) 
					reader.Close();
			}
			return instance;
		}

		public void Save(String path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return;
			}
			TextWriter writer = null;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(IntensityCompensationData));
				writer = new StreamWriter(path);
				serializer.Serialize(writer, this);
			}
			catch(Exception e)
			{
				// Any IO or serialization error is rethrown as InvalidDataException carrying only
				// the original message, and the file may already have been created by then.
				throw new InvalidDataException("Error saving intensity compensation data: " + e.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

		public IntensityCompensationArray Get(String serialNumber, String UPID)
		{
			// Only the first set with a matching serial number is searched; null is returned when
			// there is no such set, its item list is null, or it has no array with that UPID.
			SpectrometerIntensityReferenceSet set = this.FirstOrDefault((SpectrometerIntensityReferenceSet s) => s.SerialNumber == serialNumber);
			if (set == null)
				return null;
			List<IntensityCompensationArray> items = set.Items;
			if (items == null)
				return null;
			return items.FirstOrDefault((IntensityCompensationArray ica) => ica.UPID == UPID);
		}

		#endregion

	}
}
