/*
 * Stores a spectrum point array in the database: Insert builds the SQL text for one row, and the
 * explicit Select builds a new object from the first row of a query result.
 */
using System;
using System.Data;
using OV = WelnoRio.DataStructures;

namespace WelnoRio.Base
{
   public class SpectrumData : OV.IDatabaseSerialization<SpectrumData>
   {
      public SpectrumPointArray SpectrumPointArray { get; set; }

      private int SpectrumId;

      public int BackgroundSpectrumID;

      public SpectrumData()
      {
      }

      public SpectrumData(SpectrumPointArray spa)
      {
         this.SpectrumPointArray = spa;
         this.SpectrumId = spa.SpectrumId;
      }

      #region Database Helpers

      public string TableName
      {
         get { return "results_spectrumdata"; }
      }

      public string IDColumnName
      {
         get { return "spectrum_id"; }
      }

      public string Insert(int nSpectrumID)
      {
         // Doubling single quotes keeps the text inside its quoted SQL literal, so a'b becomes
         // a''b.
         string spectrum = Convert.ToString(this.SpectrumPointArray).Replace("'", "''");
         return string.Format("INSERT INTO {0} ({1}, spectrum, background_id) VALUES ('{2}','{3}','{4}');",
            this.TableName, this.IDColumnName, nSpectrumID, spectrum, this.BackgroundSpectrumID);
      }

      SpectrumData OV.IDatabaseSerialization<SpectrumData>.Select(DataTable table)
      {
         // Returns null for a missing or empty table; any rows after the first are ignored.
         if (table == null || table.Rows.Count == 0)
            return null;

         DataRow row = table.Rows[0];
         SpectrumData sd = new SpectrumData();
         // The cast gives null if the column does not hold a byte array.
         byte[] buffer = row["spectrum"] as byte[];
         sd.SpectrumPointArray = new SpectrumPointArray(buffer);

         this.SpectrumId = Convert.ToInt32(row[this.IDColumnName]);
         return sd;
      }
      #endregion
   }
}
