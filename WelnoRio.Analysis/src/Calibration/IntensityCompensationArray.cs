/*
 * Scales spectra by per-wavenumber compensation factors held in a compressed spectrum tagged with
 * a UPID attribute. The constructors store the UPID in the attribute dictionary. Calculate applies
 * the factors to a deep copy of a sequence, and GetParameter wraps this array's XML in a Parameter
 * under the ParameterSetKey key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.Calibration
{
	[Serializable]
	public class IntensityCompensationArray : CompressedSpectrum
	{
		#region Properties
		public string UPID
		{
			get
			{
				// Reads the UPID back from the attribute dictionary and falls back to an empty
				// string, so an array built without a UPID never matches a non-empty lookup.
				if (Attributes != null && Attributes.ContainsKey("UPID"))
					return Attributes["UPID"];
				return string.Empty;
			}
			private set { }
		}

		public override string Name
		{
			get { return null; }
		}
		#endregion

		#region Constructors
		public IntensityCompensationArray()
			: base()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="upid"></param>
		public IntensityCompensationArray(String upid)
			: base()
		{
			AddAttributes(upid);
		}

		public IntensityCompensationArray(Sequence sequence, String upid)
			: base(sequence, 0)
		{
			AddAttributes(upid);
		}
		#endregion

		#region Methods
		private void AddAttributes(String upid)
		{
			if (Attributes == null) Attributes = new Dictionary<String, String>();
			// Dictionary.Add throws if a UPID key is already present, so this must run only once
			// per instance.
			Attributes.Add("UPID", upid);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sequence"></param>
		/// <returns></returns>
		public Sequence Calculate(Sequence sequence)
		{
			// The caller's sequence is left unchanged; all scaling is done on this copy, which is
			// returned.
			var nComp = sequence.DeepCopy();
			var seq = GetSequence();

			// for every spectrum in the given sequence
			for (int n = 0; n < sequence.Count; ++n)
			{
				for (int i = 0; i < nComp.m_spectraData[n].m_sData.Count; ++i)
				{
					var wn = nComp.m_nWavenumbers[i];
					// The factor comes from this array's sequence at the copy's wavenumber for
					// index i, so the data, the background and the shared background at that index
					// all get the same factor.
					var f = seq[wn, -1, false];

					// multiply data and background spectrum in sequence by the corresponding value in compensation array
					nComp.m_spectraData[n].m_sData[i] *= f;
					nComp.m_spectraData[n].m_sBkg[i] *= f;
					// The shared background spectrum is scaled only on the first pass, so it is
					// multiplied once rather than once per spectrum.
					if(n == 0)
					{
						nComp.m_spectraBackground.m_sData[i] *= f;
					}
				}
			}

			return nComp;
		}

		/// <summary>
		/// Create an instance of parameter to add to sequence object.
		/// </summary>
		/// <returns></returns>
		public Parameter GetParameter()
		{
			return new Parameter(ParameterSetKey, ToXml(false));
		}

		public override void WriteXml(XmlWriter writer)
		{
			// Writes every stored attribute except Name, then writes the spectrum values as
			// element text from ToString.
			if (m_strAttributes != null)
				foreach (var sa in m_strAttributes.Where(sa => sa.Key != "Name"))
					writer.WriteAttributeString(sa.Key, sa.Value);

			writer.WriteString(ToString());
		}
		#endregion

		#region Fields

		public static String ParameterSetKey = "SpectralCompensation";

		#endregion

	}
}
