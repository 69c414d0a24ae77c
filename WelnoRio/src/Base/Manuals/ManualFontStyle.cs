/*
 * Describes one named text style (font, style, size, alignment); XmlSerializer writes each
 * property as an attribute on a single element, not as child elements.
 */
using System;
using System.Xml.Serialization;

namespace WelnoRio.Base.Manuals
{
   [Serializable]
   public class ManualFontStyle
   {
      #region Nested Properties
      [XmlAttribute]
      public string Name { get; set; }

      [XmlAttribute]
      public string Font { get; set; }

      [XmlAttribute]
      public string Style { get; set; }

      [XmlAttribute]
      public int Size { get; set; }

      [XmlAttribute]
      public string Alignment { get; set; }
      #endregion
   }
}
