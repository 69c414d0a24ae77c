/*
 * A list of Parameter that stays unique by key. Each Add overload either appends a new key or
 * overwrites the value of the existing one, and drops parameters with an empty key or value. The
 * string indexer reads a value by key and writes through Add. GetMetadata copies the pairs into a
 * SequenceMetadata, and ToString renders the set as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class ParameterSet : List<Parameter>
    {
        public ParameterSet()
        {
        }

        /// <summary>
        ///     For cloning ParameterSets, generally do to not wanting to copy a reference to an existing ParameterSet
        /// </summary>
        /// <returns></returns>
        public ParameterSet DeepCopy()
        {
            // Copies through binary serialization, so the new set shares no Parameter objects with
            // this one.
            return ObjectCopier.Clone(this);
        }

        /// <summary>
        /// A null set is ignored; every element goes through the single-item Add, so duplicates
        /// merge.
        /// </summary>
        public void Add(ParameterSet ps)
        {
            if (ps is null)
            {
                return;
            }

            foreach (var p in ps)
            {
                Add(p);
            }
        }

        public void Add(Parameter p)
        {
            if (p?.IsNullOrEmpty() == true)
            {
                return;
            }

            // An existing key keeps its position and takes the new value. Adding (a,1) and then
            // (a,2) leaves one entry whose value is 2.
            var q = Find(p1 => p1.Key == p.Key);
            if (q == null)
            {
                base.Add(p);
            }
            else
            {
                q.Value = p.Value;
            }
        }

        /// <summary>
        /// Get returns null for an unknown key. Set on a new key goes through Add, so a null or
        /// empty value for that key is dropped.
        /// </summary>
        public string this[string s]
        {
            get
            {
                foreach (var p in this)
                {
                    if (p.Key == s)
                    {
                        return p.Value;
                    }
                }

                return null;
            }

            set
            {
                foreach (var p in this)
                {
                    if (p.Key == s)
                    {
                        p.Value = value;
                        return;
                    }
                }

                Add(new Parameter(s, value));
            }
        }

        public SequenceMetadata GetMetadata()
        {
            var s = new SequenceMetadata();

            foreach (var parameter in this)
            {
                s.AddNonEmpty(parameter.Key, parameter.Value);
            }

            return s;
        }

        /// <summary>
        /// Serializes the whole set with XmlSerializer into an XML string.
        /// </summary>
        public override string ToString()
        {
            var serializer = new XmlSerializer(typeof(ParameterSet));
            var stringWriter = new StringWriter();
            serializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }
    }
}
