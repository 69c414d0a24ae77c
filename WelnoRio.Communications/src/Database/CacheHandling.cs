/*
 * Saves an ObjectCache of Sequence objects to a binary file and loads it back. ReadCacheFromFile
 * deserializes a SerializableDictionary<string, Sequence> and adds each entry to the cache with a
 * one-hour sliding expiration. WriteCacheToFile copies every cache entry into such a dictionary
 * and serializes it with BinaryFormatter. Exceptions raised while opening or formatting the file
 * are written to the console and not rethrown, so a missing or unreadable file leaves the cache as
 * it was.
 */
using System;
using WelnoRio.Base;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Runtime.Caching;
using WelnoRio.Helpers;
using WelnoRio.Analysis.Analytes;
using WelnoRio.DataStructures;

namespace WelnoRio.Communications.Database
{
    public class CacheHandling
    {
        public static void ReadCacheFromFile(ObjectCache cache, string strDataCacheFile)
        {
            if (File.Exists(strDataCacheFile))
            {
                try
                {  
                    SerializableDictionary<string, Sequence> deserialized;
                    using (var stream = new FileStream(strDataCacheFile, FileMode.Open))
                    {
                        var formatter = new BinaryFormatter();
                        // The "as" cast yields null when the file holds some other type, and then
                        // nothing is added.
                        deserialized = formatter.Deserialize(stream) as SerializableDictionary<string, Sequence>;
                        if (deserialized != null)
                        {
                            foreach (KeyValuePair<string, Sequence> keyValuePair in deserialized)
                            {
                                // ObjectCache.Add does not overwrite, so keys already in the cache
                                // keep their current value.
                                cache.Add(keyValuePair.Key, keyValuePair.Value, new CacheItemPolicy() { SlidingExpiration = new TimeSpan(1, 0, 0) });
                            }
                        }
                        stream.Close();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Cache error: " + e.Message);
                }
            }
        }
     
        public static void WriteCacheToFile(ObjectCache cache, string strDataCacheFile)
        {
            SerializableDictionary<string, Sequence> serializable = new SerializableDictionary<string, Sequence>();
            // Entries whose value is not a Sequence are stored as null by the "as" cast; this loop
            // runs outside the try, so its exceptions propagate.
            foreach (KeyValuePair<string, object> keyValuePair in cache)
            {
                serializable.Add(keyValuePair.Key, keyValuePair.Value as Sequence);
            }

            try
            {
                using (var stream = new FileStream(strDataCacheFile, FileMode.OpenOrCreate))
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, serializable);
                    stream.Close();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Cache error: " + e.Message);
            }
        }
    }
}
